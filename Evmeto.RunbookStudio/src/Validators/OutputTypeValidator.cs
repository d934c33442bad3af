/*
 * Rejects an output type whose type name is empty, and attaches the view model as the failure's
 * custom state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class OutputTypeValidator: AbstractValidator<RunbookOutputTypeViewModel>
    {
        public OutputTypeValidator()
        {
            RuleFor(x => x.TypeName)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must specify a type name.");
        }
    }
}
