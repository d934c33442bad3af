/*
 * Checks the certificate asset form before saving: a name that is present, well-formed and unique,
 * a .pfx or .cer file path, a password for PFX content, and a bounded description. Rules built on
 * the whole view model are given a property name so their messages attach to the matching field.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Validators
{
    internal class AddOrUpdateCertificateAssetValidator : AbstractValidator<AddCertificateAssetViewModel>
    {
        public const int MaxDescriptionLength = 512;

        public AddOrUpdateCertificateAssetValidator()
        {
            RuleFor(x => x.CertificateName)
                .NotEmpty()
                .WithMessage(ErrorMessages.CertificateNameRequired);

            // Runs only on a non-empty name, so an empty one reports just the required message;
            // the pattern rejects < > * % & : \ ? . + / anywhere and any trailing whitespace, so
            // "Prod Cert " fails.
            RuleFor(x => x.CertificateName)
                .Length(1, 128)
                .Matches(@"^[^\<\>\*\%\&\:\\\?\.\+\/]+(?<!\s)$")
                .When(x => x.CertificateName.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.InvalidAssetName);

            // Uniqueness is not computed here; it reads the IsNameUnique flag, which the view
            // model must set before validation.
            RuleFor(x => x)
                .Must(x => x.IsNameUnique)
                .When(x => x.CertificateName.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.CertificateNameMustBeUnique)
                .WithName("CertificateName");

            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage(ErrorMessages.CertificateFileRequired)
                .Must(IsCertificateFile)
                .WithMessage(ErrorMessages.InvalidCertificateFile);

            // A null Password makes the comparison false, so a missing password fails just as an
            // empty one does.
            RuleFor(x => x)
                .Must(x => x.Password?.Length > 0)
                .When(x => x.CertificateType == System.Security.Cryptography.X509Certificates.X509ContentType.Pfx || x.CertificateType == System.Security.Cryptography.X509Certificates.X509ContentType.Pfx)
                .WithMessage(ErrorMessages.PasswordRequired)
                .WithName("Password");

            RuleFor(x => x.Description)
                .Must(x => x.Length <= MaxDescriptionLength)
                .When(x => x.Description.IsNotNullOrEmpty())
                .WithMessage("Description must not exceed 512 characters.");
        }

        private static bool IsCertificateFile(string filePath)
        {
            if(filePath.IsNullOrEmpty()) return false;

            var extension = System.IO.Path.GetExtension(filePath);
            // The comparison ignores case, so "site.PFX" passes, while "site.pem" fails, as does a
            // path with no extension, whose extension is empty.
            return extension?.Equals(".pfx", System.StringComparison.InvariantCultureIgnoreCase) == true ||
                   extension?.Equals(".cer", System.StringComparison.InvariantCultureIgnoreCase) == true;
        }
    }
}
