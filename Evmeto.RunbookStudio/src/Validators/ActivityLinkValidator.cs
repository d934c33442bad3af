/*
 * Checks a runbook link before it is accepted. Both ends must be connected, and no other link in
 * the same runbook may join the same pair of activities. Each failure carries the link itself as
 * custom state. Disabled links are not validated at all.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using System.Linq;
using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.Validators
{
    public class ActivityLinkValidator : AbstractValidator<ActivityLink>
    {
        public ActivityLinkValidator()
        {
            RuleFor(x => x.ParentActivity)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must connect the link to a source activity.");

            RuleFor(x => x.ChildActivity)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must connect the link to a destination activity.");

            RuleFor(x => x)
                .Must(NotDuplicateAnotherLink).WithState(x => x).WithMessage(ErrorMessages.DuplicateLinkFound);
        }

        protected override bool PreValidate(
            ValidationContext<ActivityLink> context,
            ValidationResult result)
        {
            Ensure.Any.IsNotNull(context, nameof(context));

            // Returning false stops FluentValidation from running any rule. A link whose IsEnabled
            // is false therefore always yields a passing result with no errors.
            return context.InstanceToValidate.IsEnabled;
        }

        private static bool NotDuplicateAnotherLink(ActivityLink link)
        {
            // Every other link in the runbook is compared, skipping this one by Id. A match needs
            // both the parent and the child to be equal, so A→B and B→A are not duplicates.
            return link.Runbook
                       .Links
                       .Where(x => x.Id != link.Id)
                       .All(x => x.ChildActivity != link.ChildActivity || x.ParentActivity != link.ParentActivity);
        }
    }
}
