/*
 * Rejects a runbook output whose TypeName is null, empty or whitespace, attaching the output
 * itself as failure state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class RunbookOutputValidator : AbstractValidator<RunbookOutput>
    {
        public RunbookOutputValidator()
        {            
            RuleFor(x => x.TypeName)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must specify a type name.");
        }
    }
}
