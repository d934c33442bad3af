/*
 * Puts type-specific cloud collection clients behind one non-generic interface and gives them the
 * same failure handling. The explicit interface members check that a CloudResource matches
 * TLocalType, cast it, and forward it to the typed Create, Delete, Get and Update. Those typed
 * methods call the subclass's *Core methods. Any exception from a Core call is rethrown as
 * CloudOperationException, except two cases: a 404 on Delete is ignored, and a 404 on Get returns
 * null. Subclasses share the ICloudResourceStore and Parent.Id to find local copies, and compare
 * UTC last-modified times to decide whether a cloud copy must be merged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure;
using Azure.ResourceManager.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using NLog;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Provides a way to safely cast individual, type-specific cloud clients
    /// </summary>
    public abstract class AutomationCollectionClientBase
    {
        /// <summary>
        /// One static logger serves every subclass through LogWarning and LogError, so all their
        /// messages are logged under this base class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        protected static void LogWarning(string message)
        {
            Logger.Warn(message);
        }

        protected static void LogError(string message)
        {
            Logger.Error(message);
        }

        protected AutomationCollectionClientBase()
        {
        }
    }

    /// <summary>
    /// The base for classes that manage a collection of remote resources
    /// </summary>
    /// <typeparam name="TLocalType">The local object type</typeparam>
    public abstract class AutomationCollectionClientBase<TLocalType> : AutomationCollectionClientBase, IAutomationCollectionClient<TLocalType>, IAutomationCollectionClient
    where TLocalType : CloudResource
    {
        /// <summary>
        /// Gets the parent object for this item
        /// </summary>
        public CloudResource Parent { get; }

        private readonly ICloudResourceStore _cloudResourceStore;

        protected AutomationCollectionClientBase(CloudResource parent, ICloudResourceStore cloudResourceStore)
        {
            // Both arguments are required, because Parent.Id scopes every by-name lookup in the
            // store.
            _cloudResourceStore = Ensure.Any.IsNotNull(cloudResourceStore, nameof(cloudResourceStore));
            Parent = Ensure.Any.IsNotNull(parent, nameof(parent));
        }

        async Task<CloudResource> IAutomationCollectionClient.Create(CloudResource resource)
        {
            // A resource whose type does not match TLocalType is rejected here, before the cast
            // below can fail.
            EnsureArg.IsOfType(resource, typeof(TLocalType));

            return await Create((TLocalType) resource).ConfigureAwait(false);
        }

        async Task IAutomationCollectionClient.Delete(CloudResource resource)
        {
            EnsureArg.IsOfType(resource, typeof(TLocalType));

            await Delete((TLocalType) resource).ConfigureAwait(false);
        }

        async Task<CloudResource> IAutomationCollectionClient.Get(string name)
        {
            return await Get(name).ConfigureAwait(false);
        }

        public async Task<CloudResource> Update(CloudResource resource)
        {
            EnsureArg.IsOfType(resource, typeof(TLocalType));

            // Through the non-generic interface, the result of Update is marked as synchronized.
            // The typed Update below returns the UpdateCore result without marking it.
            return (await Update((TLocalType) resource).ConfigureAwait(false)).MarkAsSynchronized();
        }

        public async Task<TLocalType> Create(TLocalType localVersion)
        {
            Ensure.Any.IsNotNull(localVersion, nameof(localVersion));

            try
            {
                // MarkAsSynchronized runs inside the try, so a failure while marking is also
                // wrapped in CloudOperationException.
                return (await CreateCore(localVersion).ConfigureAwait(false)).MarkAsSynchronized();
            }
            catch (Exception exception)
            {
                // The original exception is kept as the inner exception, so callers can still
                // inspect details such as a RequestFailedException status.
                throw new CloudOperationException(exception.Message, exception);
            }
        }

        public async Task Delete(TLocalType localVersion)
        {
            Ensure.Any.IsNotNull(localVersion, nameof(localVersion));

            try
            {
                // A 404 from DeleteCore means the resource is already gone, so Delete completes
                // normally and stays idempotent.
                await DeleteCore(localVersion).ConfigureAwait(false);
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.Status == 404)
            {
                // Resource has already been deleted, no need to throw
            }
            catch (Exception exception)
            {
                throw new CloudOperationException(exception.Message, exception);
            }
        }
        
        public async Task<TLocalType> Get(string name)
        {
            // A null or empty name is rejected before any cloud call is made.
            Ensure.String.IsNotNullOrEmpty(name, nameof(name));

            try
            {
                return await GetCore(name).ConfigureAwait(false);
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.Status == 404)
            {
                // A missing resource is reported as null rather than as an exception, so callers
                // must check for null.
                return null;
            }
            catch (Exception exception)
            {
                throw new CloudOperationException(exception.Message, exception);
            }
        }

        public async Task<IList<TLocalType>> List()
        {
            try
            {
                return await ListCore().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new CloudOperationException(exception.Message, exception);
            }
        }

        public async Task<TLocalType> Update(TLocalType localVersion)
        {
            Ensure.Any.IsNotNull(localVersion, nameof(localVersion));

            try
            {
                return await UpdateCore(localVersion).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new CloudOperationException(exception.Message, exception);
            }
        }

        protected virtual Task<TLocalType> CreateCore(TLocalType localCopy)
        {
            // Subclasses that do not override this make Create fail; the NotSupportedException
            // reaches callers wrapped in CloudOperationException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// MergeWithDataFromAzure calls this when the store holds no copy under this parent with
        /// the cloud resource's name.
        /// </summary>
        protected abstract TLocalType CreateLocalCopy(string name);

        protected abstract Task DeleteCore(TLocalType localCopy);
        protected abstract Task<TLocalType> GetCore(string name);

        protected abstract Task<IList<TLocalType>> ListCore();
        protected abstract Task<TLocalType> UpdateCore(TLocalType source);

        protected bool IsNotModified(TLocalType localCopy, ResourceData resourceData)
        {
            DateTimeOffset? knownModifiedTime = localCopy.CloudModifiedTime;
            DateTimeOffset? cloudModifiedTime = GetLastModifiedOn(resourceData);

            // If only one side has a timestamp, the resource counts as modified. If both are null,
            // it counts as unchanged. For example, stored 08:15:30Z and cloud 08:15:30Z give true,
            // while stored null and cloud 08:15:30Z give false.
            if (knownModifiedTime.HasValue != cloudModifiedTime.HasValue)
            {
                return false;
            }

            return !knownModifiedTime.HasValue || knownModifiedTime.Value == cloudModifiedTime.Value;
        }

        protected bool IsModified(TLocalType localCopy, ResourceData resourceData)
        {
            DateTimeOffset? knownModifiedTime = localCopy.CloudModifiedTime;
            DateTimeOffset? cloudModifiedTime = GetLastModifiedOn(resourceData);

            // This is the exact negation of IsNotModified for every combination of null and
            // non-null timestamps.
            if (knownModifiedTime.HasValue != cloudModifiedTime.HasValue)
            {
                return true;
            }

            return knownModifiedTime.HasValue && knownModifiedTime.Value != cloudModifiedTime.Value;
        }

        protected TLocalType MergeWithDataFromAzure(ResourceData cloudCopy)
        {
            Ensure.Any.IsNotNull(cloudCopy, nameof(cloudCopy));

            if (TryGetLocalCopy(cloudCopy.Name, out TLocalType localCopy))
            {
                // When the timestamps match, the stored copy is returned untouched and no merge is
                // done.
                if (IsNotModified(localCopy, cloudCopy))
                {
                    return localCopy;
                }
            }

            // The found copy is reused when it is stale. A new one is created only when the lookup
            // found nothing.
            localCopy ??= CreateLocalCopy(cloudCopy.Name);

            // The cast throws if the merge returns a resource of a different type.
            return (TLocalType) localCopy.MergeWithDataFromAzure(cloudCopy);
        }

        protected T GetLocalCopy<T>(Guid id) where T : CloudResource
        {
            return _cloudResourceStore.FindById<T>(id);
        }

        protected TLocalType GetLocalCopy(Guid id)
        {
            return _cloudResourceStore.FindById<TLocalType>(id);
        }

        protected TLocalType GetLocalCopy(string name)
        {
            // Names are looked up among the parent's children only, so the same name under another
            // parent is not matched.
            return _cloudResourceStore.FindChildByName<TLocalType>(Parent.Id, name);
        }

        protected bool TryGetLocalCopy(string name, out TLocalType result)
        {
            return _cloudResourceStore.TryFindChildByName(Parent.Id, name, out result);
        }

        protected static DateTimeOffset? GetLastModifiedOn(ResourceData resourceData)
        {
            // The value is read by property name, and a missing or null value becomes a null
            // timestamp.
            DateTimeOffset? lastModifedOn = (DateTimeOffset?) resourceData.GetPropertyValue("LastModifiedOn");

            // Both sides are normalized to UTC before comparison. For example, 10:15:30+02:00
            // becomes 08:15:30+00:00, and the milliseconds are then trimmed.
            return lastModifedOn?.ToUniversalTime().TrimMilliseconds();
        }
    }
}
