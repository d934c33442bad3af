/*
 * Requires a script activity's Process to be non-empty, reporting the failure under the name
 * Script with the activity as its custom state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators;

public class CodeActivityValidator : AbstractActivityValidator<WorkflowScriptActivity>
{
    public CodeActivityValidator()
    {
        RuleFor(x => x.Process)
            .NotEmpty()
            .WithName("Script")
            .WithState(x => x)
            .WithMessage("You must provide a valid PowerShell script.");
    }
}
