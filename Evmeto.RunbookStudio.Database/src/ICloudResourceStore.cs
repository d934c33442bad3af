using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Database
{
    /// <summary>
    /// Subscriptions, automation accounts and their resources, held in memory and kept in the
    /// object database, keyed by their Id.
    /// </summary>
    public interface ICloudResourceStore
    {
        /// <summary>
        /// Reads every stored resource into the store, replacing what it held.
        /// </summary>
        Task LoadResourcesAsync();

        /// <summary>
        /// The resources meeting the predicate (all, when null), followed by their changes.
        /// </summary>
        IObservable<IChangeSet<CloudResource, Guid>> Connect(Func<CloudResource, bool> predicate = null);

        /// <summary>
        /// The resource with the Id when it is a T, else null.
        /// </summary>
        T FindById<T>(Guid id) where T : CloudResource;

        /// <summary>
        /// The resources of type T under the parent.
        /// </summary>
        IList<T> FindChildren<T>(Guid parentId) where T : CloudResource;

        /// <summary>
        /// The resource of type T under the parent with the name, ignoring case as Azure does, or null.
        /// </summary>
        T FindChildByName<T>(Guid parentId, string name) where T : CloudResource;

        /// <summary>
        /// Looks up a resource as FindChildByName does; true when one was found.
        /// </summary>
        bool TryFindChildByName<T>(Guid parentId, string name, out T result) where T : CloudResource;

        /// <summary>
        /// The subscriptions whose ManagedBy list holds the tenant's name.
        /// </summary>
        IList<Subscription> FindSubscriptionsManagedBy(Tenant tenant);

        /// <summary>
        /// The automation accounts of the subscription.
        /// </summary>
        IList<AutomationAccount> ListAutomationAccounts(Subscription subscription);

        /// <summary>
        /// The resources of type T in the automation account.
        /// </summary>
        IList<T> ListAssets<T>(AutomationAccount automationAccount) where T : CloudResource;

        /// <summary>
        /// The number of resources of type T.
        /// </summary>
        int GetCount<T>() where T : CloudResource;

        /// <summary>
        /// True when the parent holds no resource of type T with the name, ignoring case.
        /// </summary>
        bool IsNameUnique<T>(Guid parentId, string name) where T : CloudResource;

        /// <summary>
        /// Adds the resource, or replaces the one with its Id, in the database and the store.
        /// </summary>
        void Store(CloudResource resource);

        /// <summary>
        /// Removes the resource with the resource's Id from the database and the store; one the
        /// store does not hold is ignored.
        /// </summary>
        void Remove(CloudResource resource);

        /// <summary>
        /// Removes each of the resources as Remove does.
        /// </summary>
        void RemoveAll(IEnumerable<CloudResource> resources);
    }
}
