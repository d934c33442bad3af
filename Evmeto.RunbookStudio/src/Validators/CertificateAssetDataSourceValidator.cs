/*
 * Requires a certificate asset data source to name a certificate asset, failing when
 * CertificateName is null, empty or whitespace. It also exposes a 512-character description limit
 * as a public constant.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class CertificateAssetDataSourceValidator : AbstractValidator<CertificateAssetDataSource>
    {
        public const int MaxDescriptionLength = 512;
        public CertificateAssetDataSourceValidator()
        {
            RuleFor(x => x.CertificateName)
                .NotEmpty()
                .WithMessage("You must specify a certificate asset.");
        }
    }
}
