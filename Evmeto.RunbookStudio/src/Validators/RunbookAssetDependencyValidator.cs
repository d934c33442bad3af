/*
 * Checks that the assets an activity refers to exist in one automation account, querying
 * IAzureService and reporting warnings rather than errors. Invoke-runbook activities are checked
 * for a runbook matching their command name. For parameterized activities, each parameter's data
 * source is visited, and any missing certificate, connection, credential or variable becomes a
 * warning. Each warning is tagged with the activity name. The two checks are registered under
 * separate type tests, so an activity passing both tests gets both checks.
 */
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.Validators
{
    public class RunbookAssetDependencyValidator : AbstractValidator<Activity>
    {
        /// <summary>
        /// Built once in the constructor and reused for every activity this validator checks.
        /// </summary>
        private readonly ParameterizedActivityValidator _parameterizedActivityValidator;
        private readonly AutomationAccount _automationAccount;
        private readonly IAzureService _azureService;

        public RunbookAssetDependencyValidator(AutomationAccount automationAccount, IAzureService azureService)
        {
            // Null arguments are rejected here, before any rule is built around them.
            _automationAccount = Ensure.Any.IsNotNull(automationAccount);
            _azureService = Ensure.Any.IsNotNull(azureService);

            _parameterizedActivityValidator = new ParameterizedActivityValidator(automationAccount, azureService);

            // Rules defined inside each action apply only while its predicate holds for the
            // activity being validated.
            When(x => x is InvokeRunbookActivity, OnInvokeRunbookActivity);
            When(x => x is ParameterizedActivity, OnParameterizedActivity);
        }

        private void OnInvokeRunbookActivity()
        {
            // The When predicate guarantees the cast succeeds. Existence is judged by the activity
            // type's command name, while the message shows the activity's Name.
            Transform(x => x, x => x as InvokeRunbookActivity)
                .Must(x => RunbookExists(x.ActivityType.CommandName))
                .WithSeverity(Severity.Warning)
                .WithState(x => x.Name)
                .WithMessage(x => $"The automation account '{_automationAccount}' does not have a runbook named '{x.Name}'.");
        }

        private void OnParameterizedActivity() =>
            Transform(x => x, x => x as ParameterizedActivity)
                .SetValidator(_parameterizedActivityValidator);


        /// <summary>
        /// A runbook counts as existing when its name is not unique in the account, meaning a
        /// runbook asset already has that name.
        /// </summary>
        private bool RunbookExists(string name) =>
            !_azureService.IsResourceNameUnique<RunbookAsset>(_automationAccount, name);


        private class ParameterizedActivityValidator : AbstractValidator<ParameterizedActivity>
        {
            private readonly AutomationAccount _automationAccount;
            private readonly IAzureService _azureService;

            public ParameterizedActivityValidator(AutomationAccount automationAccount, IAzureService azureService)
            {
                _automationAccount = EnsureArg.IsNotNull(automationAccount);
                _azureService = EnsureArg.IsNotNull(azureService);

                RuleFor(x => x)
                    .Custom(MustHaveValidAssetReference);
            }

            /// <summary>
            /// Adds one warning for each parameter whose data source refers to a missing asset, so
            /// failures from several parameters accumulate in one pass.
            /// </summary>
            private void MustHaveValidAssetReference(ParameterizedActivity activity, ValidationContext<ParameterizedActivity> context)
            {
                foreach (var (parameterId, dataSource) in activity.Parameters)
                {
                    // A parameter id the activity cannot resolve is skipped; the parameters after
                    // it are still checked.
                    if (!activity.TryGetParameter(parameterId, out var parameter))
                        continue;

                    // A fresh visitor is made for each parameter because it carries that
                    // parameter's display name into the failure it builds.
                    var visitor = new DataSourceVisitor(parameter.DisplayName, _automationAccount, _azureService);
                    // Accept dispatches to the Visit overload for the data source's runtime type;
                    // a null result means nothing to report.
                    var failure = dataSource.Accept(visitor);
                    if (failure != null)
                    {
                        // Setting the severity here makes these failures warnings, and the
                        // activity name as state matches the runbook check's state.
                        failure.Severity = Severity.Warning;
                        failure.CustomState = activity.Name;
                        context.AddFailure(failure);
                    }
                }
            }

            /// <summary>
            /// Each overload asks the Azure service whether the named asset exists in the account.
            /// It returns null when the asset is found, and otherwise a failure whose property name
            /// is the parameter's display name.
            /// </summary>
            private class DataSourceVisitor : DataSourceVisitorBase<ValidationFailure>
            {
                private readonly IAzureService _azureService;
                private readonly AutomationAccount _automationAccount;
                private readonly string _parameterName;

                public DataSourceVisitor(string parameterName, AutomationAccount automationAccount, IAzureService azureService)
                {
                    _azureService = azureService;
                    _automationAccount = automationAccount;
                    _parameterName = parameterName;
                }

                public override ValidationFailure Visit(CertificateAssetDataSource dataSource)
                {
                    if (_azureService.HasCertificateWithName(_automationAccount, dataSource.CertificateName))
                        return null;

                    // For example, a missing certificate "WebCert" in account "Ops" gives
                    // "...references certificate asset 'WebCert' which does not exist in 'Ops'."
                    var warning = $"The parameter '{_parameterName}' references certificate asset '{dataSource.CertificateName}' which does not exist in '{_automationAccount.Name}'.";
                    return new ValidationFailure(_parameterName, warning);
                }

                public override ValidationFailure Visit(ConnectionAssetDataSource dataSource)
                {
                    if (_azureService.HasConnectionWithName(_automationAccount, dataSource.ConnectionName))
                        return null;


                    var warning = $"The parameter '{_parameterName}' references connection asset '{dataSource.ConnectionName}' which does not exist in '{_automationAccount.Name}'.";
                    return new ValidationFailure(_parameterName, warning);
                }

                public override ValidationFailure Visit(CredentialAssetDataSource dataSource)
                {
                    if (_azureService.HasCredentialWithName(_automationAccount, dataSource.CredentialName))
                        return null;

                    var warning = $"The parameter '{_parameterName}' references credential asset '{dataSource.CredentialName}' which does not exist in '{_automationAccount.Name}'.";
                    return new ValidationFailure(_parameterName, warning);
                }

                public override ValidationFailure Visit(VariableAssetDataSource dataSource)
                {
                    if (_azureService.HasVariableWithName(_automationAccount, dataSource.VariableName))
                        return null;

                    var warning = $"The parameter '{_parameterName}' references variable asset '{dataSource.VariableName}' which does not exist in '{_automationAccount.Name}'.";
                    return new ValidationFailure(_parameterName, warning);
                }
            }
        }
    }
}
