/*
 * Requires an import file path and a password of at least one character. A null password fails the
 * same check as an empty one.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators
{
    public class ImportSmartConnectionsValidator : AbstractValidator<ImportSmartConnectionsViewModel>
    {
        public ImportSmartConnectionsValidator()
        {
            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage("You must specify a file path.");

            RuleFor(x => x.Password)
                .Must(x => x != null && x.Length != 0)
                .WithMessage("You must specify a password to import this file.");
        }
    }
}
