/*
 * Requires a credential asset data source to name its credential asset, failing when
 * CredentialName is null, empty or whitespace.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class CredentialAssetDataSourceValidator : AbstractValidator<CredentialAssetDataSource>
    {
        public CredentialAssetDataSourceValidator()
        {
            RuleFor(x => x.CredentialName)
                .NotEmpty()
                .WithMessage("You must specify a credential asset.");
        }
    }
}
