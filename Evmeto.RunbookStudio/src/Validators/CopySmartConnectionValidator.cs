/*
 * Validates the copy-connection dialog. The name must be present, unique and match the asset-name
 * pattern, a tenant must be chosen, and each connection field is checked by its own validator.
 */
using FluentValidation;

using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators
{
    /// <summary>
    /// Validation implementation for Copy Connection dialog to validate user inputs
    /// </summary>
    public class CopySmartConnectionValidator : AbstractValidator<CopySmartConnectionViewModel>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CopySmartConnectionValidator"/> class.
        /// </summary>
        public CopySmartConnectionValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage(ErrorMessages.ConnectionNameRequired);

            
            // The rule validates the whole model to reach IsNameUnique, and reports the error
            // under Name.
            RuleFor(x => x)
                .Must(x => x.IsNameUnique).When(x => x.Name.IsNotNullOrEmpty())
                .WithName("Name")
                .WithMessage("The connection name must be unique.");

            // The When guard covers only the Matches check before it. The 1–100 length limit,
            // which carries the InvalidAssetName message, is checked regardless.
            RuleFor(x => x.Name)
                .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$").When(x => x.Name.IsNotNullOrEmpty())
                .Length(1, 100)
                .WithMessage(ErrorMessages.InvalidAssetName);
           
            RuleFor(x => x.Tenant)
                .NotEmpty()
                .WithMessage("You must select a tenant.");

            // Each field's errors come from ConnectionFieldViewModelValidator.
            RuleForEach(x => x.ConnectionFields).SetValidator(new ConnectionFieldViewModelValidator());
        }
        #endregion
    }
}
