/*
 * Checks the export dialog's inputs: a file path, a tenant unless all connections are exported,
 * and a non-empty password that matches its confirmation.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Security;

namespace Evmeto.RunbookStudio.Validators
{
    public class ExportSmartConnectionsValidator : AbstractValidator<ExportSmartConnectionsViewModel>
    {
        public ExportSmartConnectionsValidator()
        {
            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage("You must specify a file path.");

            RuleFor(x => x.Tenant)
                .NotEmpty()
                .When(x => x.ExportAllConnections == false)
                .WithMessage("You must select a tenant.");

            RuleFor(x => x.Password)
                .Must(x => x != null && x.Length != 0)
                .WithMessage("You must specify a password to protect the file.");

            RuleFor(x => x)
                .Must(ConfirmPassword)
                .OverridePropertyName("ConfirmPassword")
                .WithMessage("The passwords must match.");
        }

        private static bool ConfirmPassword(ExportSmartConnectionsViewModel viewModel)
        {
            SecureString password = viewModel.Password;
            SecureString confirmPassword = viewModel.ConfirmPassword;
            // If both passwords are null they compare equal, which leaves the missing-password
            // error to the Password rule.
            return password?.ConvertToUnsecureString() == confirmPassword?.ConvertToUnsecureString();
        }
    }
}
