/*
 * Checks the same VariableName field, but reports it under the display name Name with its own
 * message.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators;

public class VariableAssetValidator : AbstractValidator<VariableAssetDataSource>
{
    public VariableAssetValidator()
    {
        RuleFor(x => x.VariableName)
            .NotEmpty()
            .WithName("Name")
            .WithMessage("A variable name is required");
    }
}
