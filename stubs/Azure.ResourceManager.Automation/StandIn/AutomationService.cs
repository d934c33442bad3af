// Part of the stand-in for Azure.ResourceManager.Automation: the in-process Azure Automation service
// itself. Each automation account keeps its resources in memory (runbooks with their published and
// draft content and test job, assets, job schedules, jobs); an account comes into being the first time
// it is addressed, as one created beforehand in the portal would be.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    internal static class AutomationService
    {
        /// <summary>The region the stand-in's accounts live in.</summary>
        public const string Region = "westeurope";

        /// <summary>
        /// Accounts live in this static dictionary only for the life of the process, so nothing
        /// survives a restart, while the real service keeps its accounts and their resources.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AccountState> Accounts =
            new ConcurrentDictionary<string, AccountState>(StringComparer.OrdinalIgnoreCase);

        public static AccountState Account(ResourceIdentifier accountId)
            => Accounts.GetOrAdd(accountId.ToString(), _ => new AccountState(accountId));

        /// <summary>
        /// Only accounts already addressed in this process are listed, whereas the real service
        /// lists every account in the subscription.
        /// </summary>
        public static IEnumerable<AccountState> AccountsOf(string subscriptionId)
            => Accounts.Values.Where(x => string.Equals(x.Id.SubscriptionId, subscriptionId, StringComparison.OrdinalIgnoreCase)).ToList();

        public static DateTimeOffset Now => DateTimeOffset.UtcNow;
    }

    internal sealed class RunbookEntry
    {
        public AutomationRunbookData Data;
        public string PublishedContent;
        public string DraftContent = string.Empty;
        public JobRun TestJob;
    }

    internal sealed class AccountState
    {
        public readonly object Sync = new object();
        public readonly Dictionary<string, AutomationCertificateData> Certificates = Table<AutomationCertificateData>();
        public readonly Dictionary<string, AutomationConnectionData> Connections = Table<AutomationConnectionData>();
        public readonly Dictionary<string, AutomationConnectionTypeData> ConnectionTypes = Table<AutomationConnectionTypeData>();
        public readonly Dictionary<string, AutomationCredentialData> Credentials = Table<AutomationCredentialData>();
        public readonly Dictionary<string, AutomationScheduleData> Schedules = Table<AutomationScheduleData>();
        public readonly Dictionary<string, AutomationVariableData> Variables = Table<AutomationVariableData>();
        public readonly Dictionary<string, AutomationWebhookData> Webhooks = Table<AutomationWebhookData>();
        public readonly Dictionary<string, HybridRunbookWorkerGroupData> HybridWorkerGroups = Table<HybridRunbookWorkerGroupData>();
        public readonly Dictionary<string, AutomationJobScheduleData> JobSchedules = Table<AutomationJobScheduleData>();
        public readonly Dictionary<string, RunbookEntry> Runbooks = Table<RunbookEntry>();
        public readonly Dictionary<string, JobRun> Jobs = Table<JobRun>();
        public readonly Dictionary<string, string> Passwords = Table<string>();

        public AccountState(ResourceIdentifier id)
        {
            Id = id;
            var now = AutomationService.Now;
            Data = new AutomationAccountData(id, new AzureLocation(AutomationService.Region)) { CreatedOn = now, LastModifiedOn = now };

            // Every account comes with the service's built-in connection types.
            AddConnectionType("Azure", now, ("AutomationCertificateName", "System.String", false), ("SubscriptionID", "System.String", false));
            AddConnectionType("AzureServicePrincipal", now, ("ApplicationId", "System.String", false), ("TenantId", "System.String", false),
                ("CertificateThumbprint", "System.String", false), ("SubscriptionId", "System.String", false));
            AddConnectionType("AzureClassicCertificate", now, ("SubscriptionName", "System.String", false), ("SubscriptionId", "System.String", false),
                ("CertificateAssetName", "System.String", false));
        }

        public ResourceIdentifier Id { get; }

        public AutomationAccountData Data { get; }

        public ResourceIdentifier Child(string type, string name) => Id.AppendChildResource(type, name);

        public T Find<T>(Dictionary<string, T> table, string what, string name)
        {
            lock (Sync)
            {
                if (name != null && table.TryGetValue(name, out var value))
                    return value;
            }

            throw Reply.NotFound(what, name);
        }

        public List<T> All<T>(Dictionary<string, T> table)
        {
            lock (Sync)
            {
                return table.Values.ToList();
            }
        }

        public void Remove<T>(Dictionary<string, T> table, string what, string name)
        {
            lock (Sync)
            {
                if (table.Remove(name))
                    return;
            }

            throw Reply.NotFound(what, name);
        }

        /// <summary>Creates the entry when missing, then applies the update to it under the account's lock.</summary>
        /// <summary>
        /// Changes a stored resource under the account's lock; an unknown name is a not-found reply.
        /// </summary>
        public T Patch<T>(Dictionary<string, T> table, string what, string name, Action<T> update)
        {
            lock (Sync)
            {
                var value = Find(table, what, name);
                update(value);
                return value;
            }
        }

        public T Put<T>(Dictionary<string, T> table, string name, Func<T> create, Action<T> update)
        {
            lock (Sync)
            {
                if (!table.TryGetValue(name, out var value))
                {
                    value = create();
                    table[name] = value;
                }

                update(value);
                return value;
            }
        }

        private void AddConnectionType(string name, DateTimeOffset now, params (string Field, string Type, bool Encrypted)[] fields)
        {
            ConnectionTypes[name] = new AutomationConnectionTypeData(Child("connectionTypes", name))
            {
                IsGlobal = true,
                CreatedOn = now,
                LastModifiedOn = now,
                FieldDefinitions = fields.ToDictionary(
                    x => x.Field,
                    x => new AutomationConnectionFieldDefinition(x.Type) { IsEncrypted = x.Encrypted, IsOptional = false }),
            };
        }

        private static Dictionary<string, T> Table<T>() => new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
    }
}
