/*
 * Checks a graphical runbook with FluentValidation. Its name must be present and well formed, its
 * activity graph must have no cycle, and enabled activities need distinct names. Each parameter,
 * output type, link and activity is then passed to its own validator. The failures raised here
 * carry the runbook itself as custom state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;

namespace Evmeto.RunbookStudio.Validators
{
    public class GraphicalRunbookValidator : AbstractValidator<IGraphicalRunbook>
    {
        public GraphicalRunbookValidator()
        {
            this.RuleFor(x => x.Name)
                .NotEmpty()
                .WithSeverity(Severity.Error)
                .WithState(x => x)
                .WithMessage(ErrorMessages.RunbookNameIsRequired);

            // This rule runs only on a non-empty name, so a missing name yields just the
            // required-name failure and not two.
            this.RuleFor(x => x.Name)
                .Must(x => x.IsValidRunbookName())
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithSeverity(Severity.Error)
                .WithState(x => x)
                .WithMessage(ErrorMessages.InvalidRunbookName);

            // This rule checks the whole runbook, not one property. No severity is set, so the
            // library default applies.
            this.RuleFor(x => x)
                .Must(x => !x.IsCyclical())
                .WithState(x => x)
                .WithMessage(ErrorMessages.RunbookCycleFound);

            this.RuleFor(x => x.Activities)
                .Custom((x, ctx) => MustNotHaveDuplicateActivityNames(x, ctx));

            var runbookParameterValidator = new RunbookParameterValidator();
            this.RuleForEach(x => x.Parameters).SetValidator(runbookParameterValidator);

            var runbookOutputValidator = new RunbookOutputValidator();
            this.RuleForEach(x => x.OutputTypes).SetValidator(runbookOutputValidator);

            var activityLinkValidator = new ActivityLinkValidator();
            this.RuleForEach(x => x.Links).SetValidator(activityLinkValidator);

            var activityValidator = new ActivityValidator();
            this.RuleForEach(x => x.Activities).SetValidator(activityValidator);
        }

        /// <summary>
        /// Keeps only enabled activities that have a name, groups them by upper-cased name, and
        /// adds one failure per group of two or more, quoting the first member's name. For example,
        /// enabled 'Start' and 'START' give one failure naming 'Start', and a disabled 'start' is
        /// ignored.
        /// </summary>
        private static void MustNotHaveDuplicateActivityNames(IEnumerable<Activity> activities, ValidationContext<IGraphicalRunbook> validationContext)
        {
            var duplicatedActivities = activities
                .Where(x => x.IsEnabled == true && x.Name.IsNotNullOrEmpty())
                .GroupBy(x => x.Name.ToUpperInvariant())
                .Where(x => x.Count() != 1);

            foreach (var duplicateGroup in duplicatedActivities)
            {
                var activity = duplicateGroup.First();

                string duplicateMessage = $"The runbook contains two or more activities named '{activity.Name}'. Note: activity names are case-insensitive";
                // The empty property name ties the failure to the runbook as a whole, not to one
                // field.
                var validationFailure = new FluentValidation.Results.ValidationFailure(string.Empty, duplicateMessage)
                {
                    CustomState = validationContext.InstanceToValidate
                };

                validationContext.AddFailure(validationFailure);
            }
        }
    }
}
