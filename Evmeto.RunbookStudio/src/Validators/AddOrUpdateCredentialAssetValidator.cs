/*
 * Declares FluentValidation rules for the credential add/edit form: name, user name, password,
 * matching confirmation, name uniqueness and description length. Name format and uniqueness are
 * checked only when the view model reports a new credential with a non-empty name, so editing an
 * existing credential skips them. Confirmation compares both passwords as plain strings.
 */
using FluentValidation;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels.Automation;
using System;
using System.Security;

namespace Evmeto.RunbookStudio.Validators
{
    /// <summary>
    /// Validator for <see cref="AddOrUpdateCredentialAssetViewModel"/>
    /// </summary>
    internal class AddOrUpdateCredentialAssetValidator : AbstractValidator<AddOrUpdateCredentialAssetViewModel>
    {
        [UsedImplicitly]
        public const int MaxDescriptionLength = 512;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddOrUpdateCredentialAssetValidator" /> class.
        /// </summary>
        public AddOrUpdateCredentialAssetValidator()
        {
            RuleFor(x => x.CredentialName)
                .NotEmpty()
                .WithMessage(ErrorMessages.CredentialNameRequired);
            
            // Runs only once the name is non-empty, so an empty name yields just the required
            // message. The pattern rejects any of < > * % & : \ ? . + / and a trailing whitespace
            // character, so "My Cred" passes but "My Cred " and "a.b" fail.
            RuleFor(x => x.CredentialName)
                .Length(1, 128)
                .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
                .When(x => x.IsNewCredential && x.CredentialName.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.InvalidAssetName);
            
            RuleFor(x => x.UserName)
                .NotEmpty()
                .WithMessage(ErrorMessages.UserNameRequired);

            // Checks null and Length directly, so a null password and a zero-length one both give
            // the required message.
            RuleFor(x => x.Password)
                .Must(x => x != null && x.Length > 0)
                .WithMessage(ErrorMessages.PasswordRequired);

            // Validates the whole view model because it needs two properties; WithName reports the
            // failure under ConfirmPassword.
            RuleFor(x => x)
                .Must(IsPasswordConfirmed)
                .WithName("ConfirmPassword")
                .WithMessage(ErrorMessages.ConfirmPasswordRequired);

            // The view model supplies IsCredentialNameUnique; this rule only reads it and reports
            // under CredentialName.
            RuleFor(x => x)
                .Must(viewModel => viewModel.IsCredentialNameUnique)
                .When(x => x.IsNewCredential && x.CredentialName.IsNotNullOrEmpty())
                .WithName("CredentialName")
                .WithMessage(ErrorMessages.UniqueCredentialNameRequired);

            RuleFor(x => x.Description)
                .Must(description => description.Length <= MaxDescriptionLength)
                .When(x => x.Description.IsNotNullOrEmpty())
                .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");
        }

        private static bool IsPasswordConfirmed(AddOrUpdateCredentialAssetViewModel viewModel)
        {
            string password = viewModel.Password.ConvertToUnsecureString();
            string confirmPassword = viewModel.ConfirmPassword.ConvertToUnsecureString();
            return password.Equals(confirmPassword, StringComparison.InvariantCulture);
        }
    }
}
