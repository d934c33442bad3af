/*
 * Keeps cloud resources in an in-memory DynamicData cache and in the object database.
 * LoadResourcesAsync fills the cache from the database, so lookups and Connect only show stored
 * resources after it has run. Every query reads the cache alone, with no database call. Store and
 * Remove write to the database and then to the cache, and each cache change reaches the
 * subscribers of Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Database.Core
{
    /// <summary>
    /// Holds the cloud resources in a cache keyed by Id and mirrors every change to the object
    /// database, which is written first: a failed write leaves the cache unchanged.
    /// </summary>
    public sealed class CloudResourceStore : ICloudResourceStore, IDisposable
    {
        private readonly IObjectDatabase _database;
        /// <summary>
        /// The key is the resource Id, so AddOrUpdate with an Id already present replaces that
        /// entry.
        /// </summary>
        private readonly SourceCache<CloudResource, Guid> _resources = new SourceCache<CloudResource, Guid>(x => x.Id);

        public CloudResourceStore(IObjectDatabase database)
        {
            _database = Ensure.Any.IsNotNull(database, nameof(database));
        }

        public async Task LoadResourcesAsync()
        {
            var stored = await _database.FindAllAsync<CloudResource>().ConfigureAwait(false);
            // Edit sends the clear and the add as one change set, so subscribers never see an
            // empty cache between them.
            _resources.Edit(updater =>
            {
                updater.Clear();
                updater.AddOrUpdate(stored);
            });
        }

        public IObservable<IChangeSet<CloudResource, Guid>> Connect(Func<CloudResource, bool> predicate = null)
        {
            return _resources.Connect(predicate);
        }

        public T FindById<T>(Guid id) where T : CloudResource
        {
            // A missing Id and a resource of another type both give null.
            return _resources.Lookup(id).ValueOrDefault() as T;
        }

        public IList<T> FindChildren<T>(Guid parentId) where T : CloudResource
        {
            // Each call scans every cached item, so the cost grows with the whole cache, not with
            // the parent's children.
            return _resources.Items.OfType<T>().Where(x => x.ParentId == parentId).ToList();
        }

        public T FindChildByName<T>(Guid parentId, string name) where T : CloudResource
        {
            // When several children match ignoring case, the first one in cache order is returned.
            return FindChildren<T>(parentId).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool TryFindChildByName<T>(Guid parentId, string name, out T result) where T : CloudResource
        {
            result = FindChildByName<T>(parentId, name);
            return result != null;
        }

        public IList<Subscription> FindSubscriptionsManagedBy(Tenant tenant)
        {
            Ensure.Any.IsNotNull(tenant, nameof(tenant));
            return _resources.Items.OfType<Subscription>().Where(x => x.ManagedBy.Contains(tenant.Name)).ToList();
        }

        public IList<AutomationAccount> ListAutomationAccounts(Subscription subscription)
        {
            return FindChildren<AutomationAccount>(Ensure.Any.IsNotNull(subscription, nameof(subscription)).Id);
        }

        public IList<T> ListAssets<T>(AutomationAccount automationAccount) where T : CloudResource
        {
            return FindChildren<T>(Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount)).Id);
        }

        public int GetCount<T>() where T : CloudResource
        {
            return _resources.Items.OfType<T>().Count();
        }

        public bool IsNameUnique<T>(Guid parentId, string name) where T : CloudResource
        {
            // Only resources of type T count, so a resource of another type with the same name
            // still leaves the name unique.
            return FindChildByName<T>(parentId, name) is null;
        }

        /// <summary>
        /// A new instance of a stored resource takes over the stored one's OID, so the database
        /// updates it instead of refusing a second object with the same Id.
        /// </summary>
        public void Store(CloudResource resource)
        {
            Ensure.Any.IsNotNull(resource, nameof(resource));
            var stored = _resources.Lookup(resource.Id);
            // Only an instance with OID 0 takes the stored OID; one carrying its own OID keeps it.
            if (resource.OID == 0 && stored.HasValue)
            {
                resource.OID = stored.Value.OID;
            }

            _database.StoreObject(resource);
            _resources.AddOrUpdate(resource);
        }

        public void Remove(CloudResource resource)
        {
            Ensure.Any.IsNotNull(resource, nameof(resource));
            var stored = _resources.Lookup(resource.Id);
            if (!stored.HasValue)
            {
                return;
            }

            // The cached instance is removed rather than the argument, which may be another
            // instance with the same Id but without the stored OID.
            _database.RemoveObject(stored.Value);
            _resources.RemoveKey(resource.Id);
        }

        public void RemoveAll(IEnumerable<CloudResource> resources)
        {
            // ToList takes a snapshot, so the argument may be a lazy query over this store's
            // items, which each Remove changes.
            foreach (var resource in Ensure.Any.IsNotNull(resources, nameof(resources)).ToList())
            {
                Remove(resource);
            }
        }

        public void Dispose()
        {
            // Only the cache is disposed; the database was passed in and stays open.
            _resources.Dispose();
        }
    }
}
