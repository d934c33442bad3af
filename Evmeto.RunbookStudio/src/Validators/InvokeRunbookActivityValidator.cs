/*
 * Checks a runbook-invocation activity with one rule on the whole activity, added to the
 * per-parameter checks of ParameterizedActivityValidator: every parameter its activity type marks
 * required must have a data source that is present and not a NullDataSource, with the activity
 * attached as failure state.
 */
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class InvokeRunbookActivityValidator : ParameterizedActivityValidator<InvokeRunbookActivity>
    {
        public InvokeRunbookActivityValidator()
        {
            RuleFor(x => x)
                .Must(HaveAllMandatoryPropertiesAssigned)
                .WithState(x => x)
                .WithMessage("You must configure all mandatory parameters.");
        }

        private static bool HaveAllMandatoryPropertiesAssigned(InvokeRunbookActivity activity)
        {
            var requiredProperties = 
                activity.ActivityType.Parameters.Where(x => x.IsRequired);

            return requiredProperties.All(x =>
            {
                // An Id with no entry leaves dataSource null, so a missing entry fails just like
                // an explicit NullDataSource.
                activity.Parameters.TryGetValue(x.Id, out var dataSource);

                return dataSource != null && !(dataSource is NullDataSource);
            });
        }

        
    }
}
