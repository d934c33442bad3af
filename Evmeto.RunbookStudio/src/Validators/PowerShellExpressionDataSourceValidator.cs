/*
 * Requires a PowerShell expression data source to have a non-empty expression; this failure
 * carries no custom state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class PowerShellExpressionDataSourceValidator: AbstractValidator<PowerShellExpressionDataSource>
    {
        public PowerShellExpressionDataSourceValidator()
        {
            RuleFor(x => x.Expression)
                .NotEmpty()
                .WithMessage("You must provide a PowerShell expression.");
        }
    }
}
