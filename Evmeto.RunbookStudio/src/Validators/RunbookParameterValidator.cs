/*
 * Checks a runbook parameter's name and, for int and bool types, its default value. The name must
 * be non-empty and pass IsValidRunbookParameterName. The default is parse-checked only when
 * TypeName equals that type's full name, so other types accept any default. Each failure carries
 * the parameter as state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;

namespace Evmeto.RunbookStudio.Validators
{
    public class RunbookParameterValidator : AbstractValidator<RunbookParameter>
    {
        public RunbookParameterValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .Must(IsValidPowerShellName)
                .WithState(x => x)
                .WithMessage(ErrorMessages.InvalidRunbookParameterName);

            RuleFor(x => x.DefaultValue)
                .Must(IsValidInteger)
                .WithState(x => x)
                .WithMessage("The default value is not a valid integer.")
                .When(x => x.TypeName == typeof(int).FullName, ApplyConditionTo.AllValidators);

            RuleFor(x => x.DefaultValue)
                .Must(IsValidBool)
                .WithState(x => x)
                .WithMessage("The default value is not a valid boolean.")
                .When(x => x.TypeName == typeof(bool).FullName, ApplyConditionTo.AllValidators);
        }

        private static bool IsValidBool(object value)
        {
            var stringValue = value?.ToString();

            if (stringValue.IsNullOrEmpty())
            {
                return true;
            }

            // bool.TryParse ignores case and surrounding whitespace, so " TRUE " passes but "1" or
            // "yes" fails.
            return bool.TryParse(stringValue, out _);
        }

        private static bool IsValidInteger(object value)
        {
            var stringValue = value?.ToString();

            if (stringValue.IsNullOrEmpty())
            {
                return true;
            }

            return int.TryParse(stringValue, out _);
        }

        private static bool IsValidPowerShellName(string name)
        {
            return name.IsNotNullOrEmpty() && name.IsValidRunbookParameterName();
        }
    }
}
