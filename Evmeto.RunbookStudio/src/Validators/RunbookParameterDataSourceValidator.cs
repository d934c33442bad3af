/*
 * Requires a runbook parameter data source to name its parameter; NotEmpty rejects null, empty or
 * whitespace names, and no state is attached.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class RunbookParameterDataSourceValidator : AbstractValidator<RunbookParameterDataSource>
    {
        public RunbookParameterDataSourceValidator()
        {
            RuleFor(x => x.ParameterName)
                .NotEmpty()                
                .WithMessage("You must select a runbook parameter.");
        }
    }
}
