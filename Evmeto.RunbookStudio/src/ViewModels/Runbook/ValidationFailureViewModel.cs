/*
 * Read-only display wrapper that copies the message and severity of one validation failure;
 * ActivityLinkDesignerViewModel creates one per failure.
 */
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ValidationFailureViewModel : ReactiveObject
    {
        public ValidationFailureViewModel(ValidationFailure validationFailure)
        {
            validationFailure.EnsureArg(nameof(validationFailure)).IsNotNull();

            ErrorMessage = validationFailure.ErrorMessage;
            Severity = validationFailure.Severity;
        }

        public string ErrorMessage { get; }

        public Severity Severity { get; }
    }
}
