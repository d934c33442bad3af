/*
 * Validates a comparison condition by running one shared DataSourceViewModelValidator instance on
 * the left operand and then on the right operand.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class ComparisonConditionValidator : AbstractValidator<IComparisonConditionViewModel>
    {
        public ComparisonConditionValidator()
        {
            var dataSourceValidator = new DataSourceViewModelValidator();
            RuleFor(x => x.LeftOperand).SetValidator(dataSourceValidator);
            RuleFor(x => x.RightOperand).SetValidator(dataSourceValidator);
        }
    }
}
