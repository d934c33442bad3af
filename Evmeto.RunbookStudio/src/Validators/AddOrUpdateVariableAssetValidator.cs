/*
 * Declares the FluentValidation rules for the variable-asset dialog's view model. The name checks
 * for length, pattern and uniqueness run only when Variable is null, that is, when a new variable
 * is being added, and only once a name has been typed. The value check is chosen by DataType, and
 * the description has a length cap.
 */
using System;

using FluentValidation;

using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators
{
    /// <summary>
    /// Validation implementation for Variable Assets dialog to validate user inputs
    /// </summary>
    public class AddOrUpdateVariableAssetValidator : AbstractValidator<AddOrUpdateVariableAssetViewModel>
    {
        /// <summary>
        /// Shared by the description rule and its error message, so changing it updates both.
        /// </summary>
        public const int MaxDescriptionLength = 512;
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AddOrUpdateVariableAssetValidator"/> class.
        /// </summary>
        public AddOrUpdateVariableAssetValidator()
        {
            RuleFor(x => x.VariableName)
                .NotEmpty()
                .WithMessage(ErrorMessages.VariableNameRequired);

            // The pattern rejects any name that contains < > * % & : \ ? . + or /, or that ends in
            // whitespace. For example, "Vars.Prod" and "Prod " both fail.
            RuleFor(x => x.VariableName)
                .Length(1, 128).When(x => x.Variable == null && x.VariableName.IsNotNullOrEmpty())
                .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$").When(x => x.Variable == null && x.VariableName.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.InvalidAssetName);

            // The rule targets the whole model so it can read IsNameUnique, and WithName makes the
            // error show against VariableName.
            RuleFor(x => x)
                .Must(x => x.IsNameUnique).When(x => x.Variable == null && x.VariableName.IsNotNullOrEmpty())
                .WithName("VariableName")
                .WithMessage(ErrorMessages.UniqueVariableNameRequired);

            RuleFor(x => x.Value)
                .NotEmpty().When(x => x.DataType == typeof(string))
                .WithName("Value")
                .WithMessage("The value should not be empty.");


            // The value is parsed from its ToString form, so "42" passes while "4.2" and a null
            // value fail.
            RuleFor(x => x.Value)
                .Must(x => long.TryParse(x?.ToString(), out _)).When(x => x.DataType == typeof(long))
                .WithName("Value")
                .WithMessage("The value must be a valid integer.");

            // bool.TryParse ignores case, so "True" and "false" both pass, but "1" fails.
            RuleFor(x => x.Value)
               .Must(x => bool.TryParse(x?.ToString(), out _)).When(x => x.DataType == typeof(bool))
               .WithName("Value")
               .WithMessage("The value must be a value boolean");

            // For dates, only a non-null value is required; the format is not checked.
            RuleFor(x => x.Value)
              .Must(x => x != null).When(x => x.DataType == typeof(DateTime))
              .WithName("Value")
              .WithMessage("The value must be a value date/time");

            // A 513-character description fails, while a null or empty one skips the check.
            RuleFor(x => x.Description)
                .Must(x => x.Length <= MaxDescriptionLength).When(x => x.Description.IsNotNullOrEmpty())
                .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");
        }
        #endregion
    }
}
