/*
 * Validates the form model for adding or updating a connection asset, using FluentValidation rules
 * built once in the constructor. A name is always required. Its format, length and
 * case-insensitive uniqueness are checked only for a new connection whose name has been entered.
 * Several rules report under ConnectionType, so errors from the view model's own ErrorMessage and
 * from a missing licence key appear beside the type selector. Each dynamic connection field is
 * handed to the field validator.
 */
namespace Evmeto.RunbookStudio.Validators
{
    using System;
    using System.Linq;
    using FluentValidation;
    using Evmeto.RunbookStudio.Common.Extensions;
    using Evmeto.RunbookStudio.Resources;
    using Evmeto.RunbookStudio.ViewModels.Automation;

    /// <summary>
    /// AddOrUpdateConnectionAssetViewModel validator.
    /// We need this validator as new connections can have N fields of different configurations.
    /// </summary>
    public class AddOrUpdateConnectionAssetValidator : AbstractValidator<AddOrUpdateConnectionAssetViewModel>
    {
        /// <summary>
        /// Upper bound in characters for Description, enforced by the description rule near the end
        /// of the constructor.
        /// </summary>
        public const int MaxDescriptionLength = 512;

        public AddOrUpdateConnectionAssetValidator()
        {
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, string>(
                this.RuleFor(x => x.ConnectionName)
                .NotEmpty(), ErrorMessages.ConnectionNameRequired);
            // The pattern accepts one or more characters outside the set < > * % & : \ ? . + / and
            // rejects a trailing whitespace character; for example "Prod.Sql" fails on the dot and
            // "Prod " fails on the trailing space.
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, string>(
                this.RuleFor(x => x.ConnectionName)
                .Length(1, 128)
                .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
                .When(x => x.IsNewConnection && x.ConnectionName.IsNotNullOrEmpty()), ErrorMessages.InvalidAssetName);
            // The name is compared against the existing asset names ignoring case, so an existing
            // "SqlProd" blocks a new "sqlprod"; the error is attributed to ConnectionName rather
            // than to the whole model.
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, AddOrUpdateConnectionAssetViewModel>(
               this.RuleFor(x => x)
                   .Must(x => !x.ConnectionAssets.Contains(x.ConnectionName, StringComparer.OrdinalIgnoreCase))
                   .When(x => x.IsNewConnection && x.ConnectionName.IsNotNullOrEmpty())
                   .OverridePropertyName("ConnectionName"),
               ErrorMessages.ConnectionNameMustBeUnique);
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, Models.ConnectionTypeAsset>(
                this.RuleFor(x => x.ConnectionType)
                    .NotNull()
                    .WithName("ConnectionType"), ErrorMessages.ConnectionTypeRequired);
            // Passes only when the view model's ErrorMessage is empty, and that same text becomes
            // the validation message shown against ConnectionType.
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, string>(
                this.RuleFor(x => x.ErrorMessage)
                .Must(x => x.IsNullOrEmpty())
                .OverridePropertyName("ConnectionType"),
                x => x.ErrorMessage);
            // The two licence rules share a condition except for IsModuleLoaded, so at most one of
            // them fires, and the message depends on whether the module is loaded.
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, string>(
                this.RuleFor(x => x.LicenseKey)
                    .NotEmpty()
                    .When(x => x.ConnectionType != null && x.IsLicenseRequired && x.IsModuleLoaded)
                    .OverridePropertyName("ConnectionType"),
                x => $"Could not find a valid license for '{((Models.CloudResource)x.ConnectionType).Name}' and the Automation Account '{x.AutomationAccount}'. Please contact support@vendor.example for assistance.");
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, string>(
                this.RuleFor(x => x.LicenseKey)
                    .NotEmpty()
                    .When(x => x.ConnectionType != null && x.IsLicenseRequired && !x.IsModuleLoaded)
                    .OverridePropertyName("ConnectionType"),
                x => $"You must install the PowerShell module '{x.ConnectionType}' and ensure that you have a valid license. Please contact support@vendor.example for assistance.");
            // Skipped for a null or empty description, so Length is only read on a non-empty
            // string.
            DefaultValidatorOptions.WithMessage<AddOrUpdateConnectionAssetViewModel, string>(
                this.RuleFor(x => x.Description)
                    .Must(x => x.Length <= MaxDescriptionLength)
                    .When(x => x.Description.IsNotNullOrEmpty()),
                "Description must not exceed 512 characters.");
            this.RuleForEach(x => x.ConnectionFields)
                .SetValidator(new ConnectionFieldViewModelValidator());
        }
    }
}
