/*
 * Requires a variable data source to have a non-empty VariableName, using the same message as the
 * smart filter check.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators;

public class VariableAssetDataSourceValidator : AbstractValidator<VariableAssetDataSource>
{
    public VariableAssetDataSourceValidator()
    {
        RuleFor(x => x.VariableName)
            .NotEmpty()
            .WithMessage("You must specify a variable asset.");
    }
}
