/*
 * Base rules for activity validators: every enabled activity needs a non-empty Name, and disabled
 * activities skip validation. ActivityErrorState pairs an activity with extra custom state.
 */
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class ActivityErrorState
    {
        public ActivityErrorState(Activity activity, object customState)
        {
            Activity = activity;
            CustomState = customState;
        }

        public Activity Activity { get; }

        public object CustomState { get; }
    }
    public class AbstractActivityValidator<T> : AbstractValidator<T> where T : Activity
    {
        public AbstractActivityValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage("An activity label is required.")
                .WithState(x => x);
        }

        protected override bool PreValidate(ValidationContext<T> context, ValidationResult result)
        {
            Ensure.Any.IsNotNull(context, nameof(context));

            // Returning false stops FluentValidation before any rule runs, so a disabled activity
            // gives a result with no errors.
            return context.InstanceToValidate.IsEnabled;
        }
    }
}
