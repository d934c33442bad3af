/*
 * Requires a chosen schedule and host for a job schedule, and checks each runbook parameter with
 * its own validator.
 */
using FluentValidation;

using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators
{
    public class CreateJobScheduleValidator : AbstractValidator<AddOrUpdateJobScheduleViewModel>
    {
        public CreateJobScheduleValidator()
        {
            RuleFor(x => x.ScheduleName).NotEmpty().WithMessage("You must select a schedule.");

            RuleFor(x => x.RunOn).NotEmpty().WithMessage("You must select a host to run on.");

            // Each entry in Parameters is validated on its own, so errors are reported per
            // parameter.
            RuleForEach(x => x.Parameters).SetValidator(new RunbookJobParameterValidator());
        }
    }
}
