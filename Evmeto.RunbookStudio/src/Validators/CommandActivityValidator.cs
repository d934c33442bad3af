/*
 * Validates a command activity in two independent rules: a parameter set must be chosen, and every
 * required parameter of the chosen set must have a real data source. Both failures carry the whole
 * activity as custom state.
 */
using System.Linq;

namespace Evmeto.RunbookStudio.Validators
{
    using FluentValidation;
    using Models;

    public class CommandActivityValidator : ParameterizedActivityValidator<CommandActivity>
    {
        public CommandActivityValidator()
        {
            RuleFor(x => x.ParameterSet)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must select a parameter set.");

            RuleFor(x => x)
                .Must(MustConfigureMandatoryParameters)
                .WithState(x => x)
                .WithMessage("You must configure all mandatory parameters.");
        }

        private static bool MustConfigureMandatoryParameters(CommandActivity activity)
        {
            var parameterSet = activity.ActivityType.ParameterSets
                .FirstOrDefault(x => x.Name == activity.ParameterSet);

            // If no parameter set in the activity type matches the selected name, the
            // mandatory-parameter rule fails outright.
            if (parameterSet == null)
            {
                return false;
            }

            return parameterSet.Parameters
                .Where(x => x.IsRequired)
                .All(x =>
                {
                    // A missing key leaves value null, so an absent parameter fails just like an
                    // explicit null.
                    activity.Parameters.TryGetValue(x.Id, out var value);
                    return value != null && !(value is NullDataSource);
                });
        }
    }
}
