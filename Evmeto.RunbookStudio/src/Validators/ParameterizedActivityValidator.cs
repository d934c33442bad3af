/*
 * Adds a rule to the validators of every parameterized activity that walks each configured
 * parameter's data source with a visitor. The Visit overload for the source's concrete kind checks
 * the one field that kind needs and records a failure keyed by the parameter's Id. Derived
 * validators such as InvokeRunbookActivityValidator get this rule through the protected
 * constructor and add their own. A new visitor is built per parameter so each failure names the
 * parameter it belongs to.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public abstract class ParameterizedActivityValidator<T> : LoopableActivityValidator<T> where T : ParameterizedActivity
    {
        protected ParameterizedActivityValidator()
        {
            RuleFor(x => x).Custom(MustConfigureParametersCorrectly);
        }

        private static void MustConfigureParametersCorrectly(T activity, ValidationContext<T> validationContext)
        {          
            foreach (var (parameterName, dataSource) in activity.Parameters)
            {
                // A name that TryGetParameter cannot resolve is skipped, so its data source is
                // never checked.
                if (!activity.TryGetParameter(parameterName, out var parameter)) continue;
                
                var visitor = new Visitor(parameter, validationContext);

                // Accept dispatches to the Visit overload for the source's runtime type; kinds not
                // overridden here get DataSourceVisitorBase's behaviour.
                dataSource.Accept(visitor);
            }
        }

        private class Visitor : DataSourceVisitorBase
        {
            private readonly Parameter _parameter;
            private readonly ValidationContext<T> _customContext;

            public Visitor(Parameter parameter, ValidationContext<T> customContext)
            {
                _parameter = parameter;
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

                // A non-null value whose text is empty, such as an empty string, also fails; 0 or
                // false pass since they print as "0" and "False".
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

            /// <summary>
            /// An unset parameter fails here, under its own Id, only when it is required; unset
            /// optional ones pass.
            /// </summary>
            public override void Visit(NullDataSource dataSource)
            {
                if (_parameter.IsRequired)
                {
                    AddFailure("You must configure all mandatory parameters.");
                }
            }

            private void AddFailure(string errorMessage)
            {
                // DisplayName "Timeout" with "You must specify a value." gives "The 'Timeout'
                // parameter is not configured correctly. You must specify a value."
                var message = $"The '{_parameter.DisplayName}' parameter is not configured correctly. {errorMessage}";

                // The property name is the parameter Id and the attempted value is the Parameter
                // itself; CustomState is the activity under validation, so these failures carry
                // the same state as the whole-activity rules set with WithState(x => x).
                var failure = new ValidationFailure(_parameter.Id, message, _parameter)
                {
                    CustomState = _customContext.InstanceToValidate
                };

                _customContext.AddFailure(failure);
            }
        }
    }
}
