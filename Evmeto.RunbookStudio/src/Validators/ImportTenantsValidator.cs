/*
 * Requires a file path before tenants are imported, and reads the message text from the
 * ErrorMessages resources.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class ImportTenantsValidator : AbstractValidator<ImportTenantsViewModel>
    {
        public ImportTenantsValidator()
        {
            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage(ErrorMessages.ImportTenantsImportFileIsRequired);
        }
    }
}
