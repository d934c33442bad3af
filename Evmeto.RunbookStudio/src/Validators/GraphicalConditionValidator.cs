/*
 * Validates a condition tree whose nodes are comparisons or groups. Comparisons go to the nested
 * comparison validator, which rejects NullDataSource operands and also applies
 * DataSourceViewModelValidator to each operand. Groups go to a validator that requires at least
 * one child and runs this same validator on every child. Nested groups of any depth are therefore
 * checked recursively.
 */
using System.Linq;
using FluentValidation;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators
{
    internal class GraphicalConditionValidator : AbstractValidator<IConditionViewModel>
    {
        public GraphicalConditionValidator()
        {
            // This name resolves to the nested ComparisonConditionValidator below, not to the
            // top-level class with the same name.
            var comparisonConditionValidator = new ComparisonConditionValidator();
            When(x => x is ComparisonConditionViewModel, 
                 () =>
                 {
                     RuleFor(x => x as ComparisonConditionViewModel).SetValidator(comparisonConditionValidator);
                 });

            // Passing this means each group child is validated by the enclosing validator, which
            // gives recursion into nested groups without creating a new validator per level.
            var conditionGroupValidator = new ConditionGroupValidator(this);
            When(x => x is ConditionGroupViewModel,
                 () =>
                 {
                     RuleFor(x => x as ConditionGroupViewModel).SetValidator(conditionGroupValidator);
                 });
        }

        private class ConditionGroupValidator : AbstractValidator<ConditionGroupViewModel>
        {
            public ConditionGroupValidator(GraphicalConditionValidator parent)
            {
                RuleFor(x => x.Conditions).Must(x => x.Any()).WithMessage("You must configure at least one condition.");
                RuleForEach(x => x.Conditions).SetValidator(parent);
            }
        }

        internal class ComparisonConditionValidator : AbstractValidator<ComparisonConditionViewModel>
        {
            private readonly DataSourceViewModelValidator _dataSourceValidator;

            public ComparisonConditionValidator()
            {
                _dataSourceValidator = new DataSourceViewModelValidator();

                // For a NullDataSource operand that passes the IsNotNull check, two failures are
                // reported, because the rule below also runs: this message and the generic one
                // from DataSourceViewModelValidator.
                RuleFor(x => x.LeftOperand).Must(x => !(x.DataSource is NullDataSource)).WithMessage("You must configure the left condition operand.");
                RuleFor(x => x.LeftOperand).SetValidator(_dataSourceValidator).When(
                    x => x.IsNotNull());

                RuleFor(x => x.RightOperand).Must(x => !(x.DataSource is NullDataSource)).WithMessage("You must configure the right condition operand.");
                RuleFor(x => x.RightOperand).SetValidator(_dataSourceValidator).When(
                    x => x.IsNotNull());
            }
        }
    }
}
