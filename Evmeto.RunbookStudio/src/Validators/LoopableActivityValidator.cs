/*
 * For loopable activities whose loop exit condition is enabled, requires a non-empty exit
 * expression and a non-zero loop delay. When the condition is disabled, both rules are skipped.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public abstract class LoopableActivityValidator<T>: AbstractActivityValidator<T> where T:LoopableActivity
    {
        protected LoopableActivityValidator()
        {
            RuleFor(x => x.LoopExitCondition)
                .Must(x => x.Expression.IsNotNullOrEmpty())
                .When(x => x.LoopExitCondition.IsEnabled)
                .WithState(x => x)
                .WithMessage("You must provide a retry exit condition.");

            // Only an exact zero fails; a delay of 0.5 seconds passes.
            RuleFor(x => x.LoopDelay)
                .Must(x => x.TotalSeconds != 0d)
                .When(x => x.LoopExitCondition.IsEnabled)
                .WithState(x => x)
                .WithMessage("You must specify a retry loop delay.");
        }
    }
}
