/*
 * Contract for the Azure session and its automation resources. It exposes sign-in state, the
 * active subscription and automation account, and DynamicData caches and change-set streams of
 * CloudResource items keyed by Guid. It also offers async operations to create, download, publish,
 * remove and run resources. Implementations are disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IAzureService : IDisposable
    {
        AutomationAccount ActiveAutomationAccount { get; set; }

        Subscription ActiveSubscription { get; set; }

        IObservableCache<AutomationAccount, Guid> AutomationAccounts { get; }

        bool IsSignedIn { get; }

        IObservableCache<Subscription, Guid> Subscriptions { get; }

        ITenantService Tenants { get; }

        /// <summary>
        /// Emits a boolean connection state as an observable stream.
        /// </summary>
        IObservable<bool> WhenConnected { get; }
        /// <summary>
        /// Streams changes only for resources of the given type under one automation account.
        /// </summary>
        IObservable<IChangeSet<TResource, Guid>> Connect<TResource>(AutomationAccount automationAccount) where TResource : CloudResource;

        /// <summary>
        /// A null predicate, the default, applies no filter argument.
        /// </summary>
        IObservable<IChangeSet<CloudResource, Guid>> Connect(Func<CloudResource, bool> predicate = null);

        IObservable<IChangeSet<T, Guid>> Connect<T>(Func<T, bool> predicate = null) where T : CloudResource;

        Task ConnectToAzure();

        Task<TResource> CreateOrUpdateAutomationResource<TResource>(TResource resource) where TResource : CloudResource;

        void DisconnectFromAzure();

        Task DownloadAutomationResource(CloudResource resource);

        ConnectionTypeAsset FindConnectionType(AutomationAccount automationAccount, string name);

        Task<Uri> GenerateAutomationWebhookUri(AutomationAccount automationAccount);

        int GetCount<T>() where T : CloudResource;

        /// <summary>
        /// Name uniqueness is checked per automation account and per resource type.
        /// </summary>
        bool IsResourceNameUnique<T>(AutomationAccount automationAccount, string name) where T : CloudResource;

        bool IsRunbookUploadAllowed(string runbookName);

        IList<T> ListAssets<T>(AutomationAccount automationAccount) where T : CloudResource;

        /// <summary>
        /// This overload takes the parent's Guid directly instead of an AutomationAccount.
        /// </summary>
        IList<T> ListAssets<T>(Guid parentId) where T : CloudResource;

        T Lookup<T>(Guid id) where T : CloudResource;

        T LookupByName<T>(AutomationAccount automationAccount, string name) where T : CloudResource;

        Task PublishRunbook(RunbookAsset runbookAsset);

        Task RemoveAutomationResource(CloudResource resource);

        /// <summary>
        /// Job parameters are passed as name/value strings, and runOn is a plain string.
        /// </summary>
        Task<RunbookJob> StartRunbookJob(RunbookAsset runbook, string runOn, IDictionary<string, string> parameters);

        /// <summary>
        /// Returns a disposable test-job service synchronously, not a Task.
        /// </summary>
        IRunbookTestJobService StartRunbookTestJob(RunbookAsset runbook);

        /// <summary>
        /// Synchronization is switched per subscription or per automation account, in
        /// Disable/Enable pairs.
        /// </summary>
        void DisableSynchronization(Subscription subscription);

        void EnableSynchronization(Subscription subscription);

        void DisableSynchronization(AutomationAccount automationAccount);

        void EnableSynchronization(AutomationAccount automationAccount);
    }
}
