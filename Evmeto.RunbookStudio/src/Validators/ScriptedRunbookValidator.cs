/*
 * Checks only a scripted runbook's name. It must be non-empty, and once present it must pass
 * IsValidRunbookName. Both failures are errors that carry the runbook as custom state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;

namespace Evmeto.RunbookStudio.Validators
{
    public class ScriptedRunbookValidator : AbstractValidator<IScriptedRunbook>
    {
        public ScriptedRunbookValidator()
        {
            this.RuleFor(x => x.Name)
                .NotEmpty()
                .WithSeverity(Severity.Error)
                .WithState(x => x)
                .WithMessage(ErrorMessages.RunbookNameIsRequired);

            // Guarded by the non-empty condition, so a blank name reports only the required-name
            // message.
            this.RuleFor(x => x.Name)
                .Must(x => x.IsValidRunbookName())
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithSeverity(Severity.Error)
                .WithState(x => x)
                .WithMessage(ErrorMessages.InvalidRunbookName);
        }
    }
}
