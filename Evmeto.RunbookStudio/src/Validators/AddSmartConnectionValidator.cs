/*
 * Validates the form for adding a smart connection. The name must be present, unique and well
 * formed, a tenant and a connection type must be chosen, and each dynamic field is checked by the
 * field validator. Unlike the connection asset validator, the name rules apply on every validation
 * rather than only for new items.
 */
namespace Evmeto.RunbookStudio.Validators
{
    using FluentValidation;
    using Evmeto.RunbookStudio.Common.Extensions;
    using Evmeto.RunbookStudio.Resources;
    using Evmeto.RunbookStudio.ViewModels.Runbook;

    /// <summary>
    /// AddSmartConnectionViewModel validator.
    /// We need this validator as new connections can have N fields of different configurations.
    /// </summary>
    public class AddSmartConnectionValidator : AbstractValidator<AddSmartConnectionViewModel>
    {
        public AddSmartConnectionValidator()
        {
            DefaultValidatorOptions.WithMessage<AddSmartConnectionViewModel, string>(
                this.RuleFor(x => x.Name)
                    .NotEmpty(), ErrorMessages.ConnectionNameRequired);
            // Uniqueness is not computed here; the rule relies on the view model's IsNameUnique
            // flag and is skipped while the name is empty.
            DefaultValidatorOptions.WithMessage<AddSmartConnectionViewModel, AddSmartConnectionViewModel>(
               this.RuleFor(x => x)
                   .Must(x => x.IsNameUnique)
                   .When(x => x.Name.IsNotNullOrEmpty())
                   .WithName("Name"),
               "The connection name must be unique within the selected tenant.");
            // Uses the same character pattern as asset names, but with a limit of 100 characters
            // instead of 128.
            DefaultValidatorOptions.WithMessage<AddSmartConnectionViewModel, string>(
                this.RuleFor(x => x.Name)
                    .Length(1, 100)
                    .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
                    .When(x => x.Name.IsNotNullOrEmpty()), ErrorMessages.InvalidAssetName);
            DefaultValidatorOptions.WithMessage<AddSmartConnectionViewModel, Models.Tenant>(
                this.RuleFor(x => x.Tenant)
                    .NotEmpty(),
                "You must select a tenant.");
            DefaultValidatorOptions.WithMessage<AddSmartConnectionViewModel, Models.ConnectionType>(
               this.RuleFor(x => x.ConnectionType)
                   .NotNull(),
               "You must specify a connection type.");
            this.RuleForEach(x => x.ConnectionFields)
                .SetValidator(new ConnectionFieldViewModelValidator());
        }
    }
}
