/*
 * Serves as the base for type-specific activity validators and adds one rule for every derived
 * type: the activity's Name must not be empty. The selector is an expression tree over the Name
 * getter of RunbookElement, found by reflection including non-public getters. Failures are
 * reported under the property name Label.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Evmeto.RunbookStudio.Validators
{
    public abstract class ActivityValidatorBase<T> : AbstractValidator<T>
        where T : Activity
    {
        protected ActivityValidatorBase()
        {
            ParameterExpression x = Expression.Parameter(typeof(T), nameof(x));

            Expression<Func<T, string>> activityNameExpression =
                Expression.Lambda<Func<T, string>>(Expression.Property(x, typeof(RunbookElement).GetMethod("get_Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)), x);

            RuleFor(activityNameExpression)
                .NotEmpty()
                .OverridePropertyName("Label")
                .WithMessage("You must provide a label for the activity.");
        }
    }
}
