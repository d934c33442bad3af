/*
 * Checks one runbook job parameter's value. An empty value fails only when the parameter is
 * required. String parameters accept any text, and every other type must be convertible through
 * CanChangeTypeTo.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators;

public sealed class RunbookJobParameterValidator : AbstractValidator<IRunbookJobParameterViewModel>
{
    public RunbookJobParameterValidator()
    {
        RuleFor(x => x).Custom(ValidateParameter);
    }

    private static void ValidateParameter(IRunbookJobParameterViewModel parameter, ValidationContext<IRunbookJobParameterViewModel> context)
    {
        // The ?. makes a null Value give null text, so null and empty both count as missing. The
        // return then skips the type checks for optional parameters left empty.
        if (string.IsNullOrEmpty(parameter.Value?.ToString()))
        {
            if (parameter.IsRequired)
            {
                context.AddFailure(parameter.ParameterName, "You must provide value.");
            }

            return;
        }

        if (parameter.ParameterType == typeof(string))
        {
            return;
        }

        if (parameter.Value.CanChangeTypeTo(parameter.ParameterType))
        {
            return;
        }

        context.AddFailure(parameter.ParameterName, "You must provide a valid " + parameter.TypeName + " value.");
    }
}
