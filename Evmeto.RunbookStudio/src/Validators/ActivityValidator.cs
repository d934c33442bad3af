/*
 * Sends an activity to the validator for its runtime subtype. The constructor creates one
 * validator per subtype and registers a When condition for each, so only branches whose type test
 * passes add their rules. Every branch projects the Activity onto its subtype and attaches the
 * stored validator to that projection. Command and invoke-runbook activities use Transform, while
 * junction, smart and workflow script activities use a hand-built `x as Subtype` expression passed
 * to RuleFor.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;
using System;
using System.Linq.Expressions;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class ActivityValidator : AbstractValidator<Activity>
    {
        private readonly InvokeRunbookActivityValidator _invokeRunbookActivityValidator;
        private readonly CommandActivityValidator _commandActivityValidator;
        private readonly JunctionActivityValidator _junctionActivityValidator;
        private readonly SmartActivityValidator _smartActivityValidator;
        private readonly CodeActivityValidator _codeActivityValidator;

        public ActivityValidator()
        {
            _invokeRunbookActivityValidator = new InvokeRunbookActivityValidator();
            _commandActivityValidator = new CommandActivityValidator();
            _junctionActivityValidator = new JunctionActivityValidator();
            _smartActivityValidator = new SmartActivityValidator();
            _codeActivityValidator = new CodeActivityValidator();

            // The type tests are independent, not exclusive. An object whose type matches more
            // than one of them is checked by every matching branch.
            When(x => x is InvokeRunbookActivity, OnInvokeRunbookActivityActivity);
            When(x => x is JunctionActivity, OnJunctionActivity);
            When(x => x is WorkflowScriptActivity, OnCodeActivity);
            When(x => x is CommandActivity, OnCommandActivity);
            When(x => x is SmartActivity, OnSmartActivity);
        }
        private void OnCommandActivity()
        {
            // Transform maps the activity onto itself cast to CommandActivity. The enclosing When
            // guard ensures the cast succeeds before CommandActivityValidator sees the value.
            Transform(
                x => x,
                x => x as CommandActivity).SetValidator(_commandActivityValidator);
        }

        private void OnInvokeRunbookActivityActivity()
        {
            Transform(
                x => x,
                x => x as InvokeRunbookActivity).SetValidator(_invokeRunbookActivityValidator);
        }

        private void OnJunctionActivity()
        {
            // This builds the typed selector x => x as JunctionActivity as an expression tree, so
            // RuleFor gets a member expression for the child validator. The When guard means
            // TypeAs never produces null here.
            ParameterExpression x = Expression.Parameter(typeof(Activity), "x");
            RuleFor(Expression.Lambda<Func<Activity, JunctionActivity>>(
                Expression.TypeAs(x, typeof(JunctionActivity)),
                x)).SetValidator(_junctionActivityValidator);
        }

        private void OnSmartActivity()
        {
            ParameterExpression x = Expression.Parameter(typeof(Activity), "x");
            RuleFor(Expression.Lambda<Func<Activity, SmartActivity>>(
                Expression.TypeAs(x, typeof(SmartActivity)),
                x)).SetValidator(_smartActivityValidator);
        }

        private void OnCodeActivity()
        {
            ParameterExpression x = Expression.Parameter(typeof(Activity), "x");
            RuleFor(Expression.Lambda<Func<Activity, WorkflowScriptActivity>>(
                Expression.TypeAs(x, typeof(WorkflowScriptActivity)),
                x)).SetValidator(_codeActivityValidator);
        }
    }
}
