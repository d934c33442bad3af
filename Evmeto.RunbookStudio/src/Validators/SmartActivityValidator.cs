/*
 * Validates a SmartActivity before use. A connection must be selected, and each required parameter
 * must be configured. Required cascading (discovery) parameters need a value in SmartValues, and
 * the other required parameters need a data source in Parameters. Each filter that has a matching
 * smart filter has its data source checked by a visitor. The custom rules run against the whole
 * activity and add failures keyed by the parameter or smart filter Id, each carrying the activity
 * as custom state.
 */
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators;

public class SmartActivityValidator : ParameterizedActivityValidator<SmartActivity>
{
    public SmartActivityValidator()
    {
        RuleFor(x => x.ConnectionId)
            .NotEmpty()
            .WithState(x => x)
            .WithMessage("You must select a connection.");

        RuleFor(x => x)
            .Custom(MustConfigureMandatorySmartProperties);

        RuleFor(x => x)
            .Custom(MustConfigureMandatoryParameters);

        RuleFor(x => x)
            .Custom(MustConfigureFilters);
    }

    private static void MustConfigureMandatoryParameters(SmartActivity activity, ValidationContext<SmartActivity> context)
    {
        // Design may be null; the ?? below then turns the missing sequence into an empty loop, so
        // no parameter failure is added.
        var mandatoryParameters = activity.Design?.Parameters
            .Where(x => !x.IsCascading && x.IsRequired);

        foreach (var parameter in mandatoryParameters ?? Enumerable.Empty<Parameter>())
        {
            // TryGetValue leaves dataSource null when the Id is absent, so a missing entry and an
            // explicit NullDataSource both fail.
            activity.Parameters.TryGetValue(parameter.Id, out IDataSource? dataSource);

            if (dataSource == null || dataSource is NullDataSource)
            {
                context.AddError(parameter.Id, $"You must configure the '{parameter.DisplayName}' parameter.", activity);
            }
        }
    }

    private static void MustConfigureMandatorySmartProperties(SmartActivity activity, ValidationContext<SmartActivity> context)
    {
        // This is the IsCascading complement of MustConfigureMandatoryParameters, so each required
        // parameter is checked by exactly one of the two rules.
        var mandatoryParameters = activity.Design?.Parameters
            .Where(x => x.IsCascading && x.IsRequired);

        foreach (var parameter in mandatoryParameters ?? Enumerable.Empty<Parameter>())
        {
            activity.SmartValues.TryGetValue(parameter.Id, out var value);

            if (!value.IsNotNullOrEmpty())
            {
                var errorMessage = $"You must configure the '{parameter.DisplayName}' discovery parameter.";
                context.AddError(parameter.Id, errorMessage, activity);
            }
        }
    }

    private static void MustConfigureFilters(SmartActivity activity, ValidationContext<SmartActivity> context)
    {
        // A filter without a matching smart filter is skipped; the filters after it are still
        // checked.
        foreach (var filterValue in activity.Filters)
        {
            if (!activity.TryGetSmartFilter(filterValue.Id, out var smartFilter))
            {
                continue;
            }

            // A new visitor per filter ties each failure message to that filter's display name and
            // value.
            var visitor = new FilterValueVisitor(smartFilter, filterValue, context);
            filterValue.DataSource.Accept(visitor);
        }
    }

    /// <summary>
    /// Double-dispatch target for a filter's data source: each Visit override checks the one field
    /// that identifies its kind of source and reports through AddFailure.
    /// </summary>
    private class FilterValueVisitor : DataSourceVisitorBase
    {
        private readonly ValidationContext<SmartActivity> _customContext;
        private readonly FilterValue _filterValue;
        private readonly SmartFilter _smartFilter;

        public FilterValueVisitor(SmartFilter smartFilter, FilterValue filterValue, ValidationContext<SmartActivity> customContext)
        {
            _smartFilter = smartFilter;
            _filterValue = filterValue;
            _customContext = customContext;
        }

        public override void Visit(ActivityOutputDataSource dataSource)
        {
            if (dataSource.ActivityName.IsNullOrEmpty())
            {
                AddFailure("You must specify an activity");
            }
        }

        public override void Visit(CertificateAssetDataSource dataSource)
        {
            if (dataSource.CertificateName.IsNullOrEmpty())
            {
                AddFailure("You must specify a certificate asset.");
            }
        }

        public override void Visit(ConnectionAssetDataSource dataSource)
        {
            if (dataSource.ConnectionName.IsNullOrEmpty())
            {
                AddFailure("You must specify a connection asset.");
            }
        }

        public override void Visit(ConstantValueDataSource dataSource)
        {
            var value = dataSource.Value;

            // A value whose ToString is empty, such as an empty string, fails the same way as
            // null.
            if (value == null || value.ToString().IsNullOrEmpty())
            {
                AddFailure("You must specify a value.");
            }
        }

        public override void Visit(CredentialAssetDataSource dataSource)
        {
            if (dataSource.CredentialName.IsNullOrEmpty())
            {
                AddFailure("You must specify a credential asset.");
            }
        }

        public override void Visit(RunbookParameterDataSource dataSource)
        {
            if (dataSource.ParameterName.IsNullOrEmpty())
            {
                AddFailure("You must specify a runbook parameter.");
            }
        }

        public override void Visit(PowerShellExpressionDataSource dataSource)
        {
            if (dataSource.Expression.IsNullOrEmpty())
            {
                AddFailure("You must provide a PowerShell expression.");
            }
        }

        public override void Visit(VariableAssetDataSource dataSource)
        {
            if (dataSource.VariableName.IsNullOrEmpty())
            {
                AddFailure("You must specify a variable asset.");
            }
        }

        public override void Visit(NullDataSource dataSource)
        {
            // A NullDataSource fails unconditionally, because it means no source was chosen at
            // all.
            AddFailure("You must specity a data source.");
        }

        private void AddFailure(string errorMessage)
        {
            // For example, a filter displayed as Region with an empty constant yields "The
            // 'Region' filter is not configured correctly. You must specify a value."
            var msg = $"The '{_smartFilter.DisplayName}' filter is not configured correctly. " + errorMessage;

            // The failure is keyed by the smart filter Id and carries the FilterValue as the
            // attempted value. Its custom state is the whole activity, like the state used by the
            // other rules.
            var failure = new ValidationFailure(_smartFilter.Id, msg, _filterValue)
            {
                CustomState = _customContext.InstanceToValidate
            };

            _customContext.AddFailure(failure);
        }
    }
}
