/*
 * Extension helpers for automation assets. The name checks negate
 * IAzureService.IsResourceNameUnique for each asset type, and the runbook predicates forward to
 * extension methods on RunbookState and RunbookType. The remaining helpers sort resources by name,
 * infer a variable's CLR type from its JSON-encoded value, and roll up the sync status of a set of
 * resources into one value. Every helper is stateless, so the helpers can be called in any order.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Extensions
{
    public static class AutomationAssetEx
    {
        /// <summary>
        /// Returns true when a certificate with this name already exists in the account, because
        /// uniqueness is negated. Only the service is validated, and the account and name are
        /// passed through to IsResourceNameUnique as given. The other Has…WithName methods follow
        /// the same pattern, differing only in the asset type argument.
        /// </summary>
        public static bool HasCertificateWithName(this IAzureService azure, AutomationAccount automationAccount, string name)
        {
            EnsureArg.IsNotNull(azure, nameof(azure));

            return !azure.IsResourceNameUnique<CertificateAsset>(automationAccount, name);
        }

        public static bool HasConnectionWithName(this IAzureService azure, AutomationAccount automationAccount, string name)
        {
            EnsureArg.IsNotNull(azure, nameof(azure));

            return !azure.IsResourceNameUnique<ConnectionAsset>(automationAccount, name);
        }

        public static bool HasCredentialWithName(this IAzureService azure, AutomationAccount automationAccount, string name)
        {
            EnsureArg.IsNotNull(azure, nameof(azure));

            return !azure.IsResourceNameUnique<CredentialAsset>(automationAccount, name);
        }

        public static bool HasRunbookWithName(this IAzureService azureService, AutomationAccount automationAccount, string name)
        {
            EnsureArg.IsNotNull(azureService, nameof(azureService));

            return !azureService.IsResourceNameUnique<RunbookAsset>(automationAccount, name);
        }

        public static bool HasScheduleWithName(this IAzureService azureService, AutomationAccount automationAccount, string name)
        {
            EnsureArg.IsNotNull(azureService, nameof(azureService));

            return !azureService.IsResourceNameUnique<ScheduleAsset>(automationAccount, name);
        }

        public static bool HasVariableWithName(this IAzureService azureService, AutomationAccount automationAccount, string name)
        {
            EnsureArg.IsNotNull(azureService, nameof(azureService));

            return !azureService.IsResourceNameUnique<VariableAsset>(automationAccount, name);
        }

        /// <summary>
        /// The asset itself must not be null; the answer comes entirely from the state value's own
        /// IsPublishedVersionAvailable extension.
        /// </summary>
        public static bool IsPublishishedVersionAvailable(this RunbookAsset runbookAsset)
        {
            EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

            return runbookAsset.RunbookState.IsPublishedVersionAvailable();
        }

        public static bool IsDraftVersionAvailable(this RunbookAsset runbookAsset)
        {
            EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

            return runbookAsset.RunbookState.IsDraftVersionAvailable();
        }

        /// <summary>
        /// Checks if the runbook's type is graphical
        /// </summary>
        /// <param name="runbookAsset">The <see cref="RunbookAsset"/> to check</param>
        /// <returns>True the <see cref="RunbookAsset"/>'s RunbookType is graphical</returns>
        public static bool IsGraphical(this RunbookAsset runbookAsset)
        {
            EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

            return runbookAsset.RunbookType.IsGraphical();
        }

        /// <summary>
        /// Forwards to the RunbookType extension, so what counts as scripted or graphical is
        /// decided there.
        /// </summary>
        public static bool IsScripted(this RunbookAsset runbookAsset)
        {
            EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

            return runbookAsset.RunbookType.IsScripted();
        }

        /// <summary>
        /// Not declared as an extension method, so it is called as
        /// AutomationAssetEx.OrderByName(items). The null check runs immediately, but sorting is
        /// deferred until the result is enumerated and uses the default string comparer on Name.
        /// </summary>
        public static IEnumerable<T> OrderByName<T>(IEnumerable<T> source)
            where T : CloudResource
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            return source.OrderBy(x => x.Name);
        }

        /// <summary>
        /// Encrypted variables report string without touching Value. A null variable, a null Value,
        /// or a value that parses to null all reach the null case and return null.
        /// </summary>
        public static Type GetDataType(this VariableAsset variableAsset)
        {
            if (variableAsset?.IsEncrypted == true)
            {
                return typeof(string);
            }

            switch (variableAsset?.Value?.FromJsonString())
            {
                case null:
                    return null;

                case int numeric:
                    return typeof(int);

                default:
                    // Parses Value a second time and reports the runtime type of whatever
                    // FromJsonString produced.
                    return variableAsset.Value.FromJsonString().GetType();
            }
        }


        /// <summary>
        /// Statuses are grouped and then tested in precedence order, so one erroring resource
        /// outweighs any number of conflicts. For example, one UpdateConflict and one
        /// ModifiedOnPrem yields UpdateConflict. An empty sequence matches no test and reports
        /// Synchronized.
        /// </summary>
        public static SyncStatus ResourceStatus(this IEnumerable<CloudResource> resources)
        {
            // Preferred order: error, conflict, changed, unchanged

            var groups = resources.GroupBy(x => x.SyncStatus).ToList();

            if (groups.Any(x => x.Key.IsError()))
                return SyncStatus.UploadError;

            if (groups.Any(x => x.Key.IsConflict()))
                return SyncStatus.UpdateConflict;

            if (groups.Any(x => x.Key.IsChangedOnPrem()))
                return SyncStatus.ModifiedOnPrem;

            return SyncStatus.Synchronized;
        }
    }
}
