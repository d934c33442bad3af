/*
 * Lists the subscriptions visible through an Azure subscription collection and reconciles each
 * with the record kept in the local cloud resource store. List walks the collection, and
 * MergeWithOnPrem either returns the stored record or creates or updates one and tags it
 * ModifiedInCloud. Entries that the merged object reports as deleted are dropped. TenantId is
 * shared state: it becomes the parent id of new records and is compared against stored ones. Every
 * create, read, update and delete member throws NotSupportedException, so only listing works.
 */
using Azure.ResourceManager.Resources;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <inheritdoc cref="ISubscriptionCollectionClient"/>
    public sealed class SubscriptionCollectionClient : ISubscriptionCollectionClient
    {
        private readonly ICloudResourceStore _cloudResourceStore;
        private readonly SubscriptionCollection _subscriptions;

        public SubscriptionCollectionClient(Guid tenantId, SubscriptionCollection subscriptions, ICloudResourceStore cloudResourceStore)
        {
            TenantId = tenantId;
            _subscriptions = Ensure.Any.IsNotNull(subscriptions, nameof(subscriptions));
            _cloudResourceStore = Ensure.Any.IsNotNull(cloudResourceStore, nameof(cloudResourceStore));
        }

        /// <summary>
        /// Settable after construction; changing it makes the next List treat every stored
        /// subscription with the old parent as changed.
        /// </summary>
        public Guid TenantId { get; set; }
        

        private Subscription MergeWithOnPrem(SubscriptionData cloudVersion)
        {
            // The TryParse result is discarded: a null or unrecognised cloud state leaves state at
            // the enum's default value, which is then stored or compared like any other.
            _ = Enum.TryParse(cloudVersion.State?.ToString(), out SubscriptionState state);
            var name = cloudVersion.DisplayName;
            var localOnlyCopy = _cloudResourceStore.GetSubscriptionById(cloudVersion.Id);
            if (localOnlyCopy is null)
            {
                // No stored record: build a new one from the cloud data, requiring SubscriptionId
                // to parse as a GUID, and mark it ModifiedInCloud.
                return new Subscription(Ensure.String.IsGuid(cloudVersion.SubscriptionId), name, TenantId)
                {
                    State = state,
                    SyncStatus = SyncStatus.ModifiedInCloud
                };
            }

            // Name comparison is ordinal, so a change only in letter case counts as a change. When
            // name, parent and state all match, the stored record is returned as is, keeping its
            // existing SyncStatus.
            if (name.Equals(localOnlyCopy.Name, StringComparison.Ordinal)
                && TenantId == localOnlyCopy.ParentId
                && state == localOnlyCopy.State)
            {
                return localOnlyCopy;
            }

            localOnlyCopy.SyncStatus = SyncStatus.ModifiedInCloud;
            localOnlyCopy.ParentId = TenantId;
            localOnlyCopy.State = state;
            localOnlyCopy.Name = name;
            return localOnlyCopy;
        }

        Task IAutomationCollectionClient.Delete(CloudResource resource)
        {
            throw new NotSupportedException();
        }

        Task<CloudResource> IAutomationCollectionClient.Create(CloudResource resource)
        {
            throw new NotSupportedException();
        }

        Task<CloudResource> IAutomationCollectionClient.Get(string name)
        {
            throw new NotSupportedException();
        }

        Task<CloudResource> IAutomationCollectionClient.Update(CloudResource resource)
        {
            throw new NotSupportedException();
        }

        public Task Delete(Subscription resource)
        {
            throw new NotSupportedException();
        }

        public Task<Subscription> Create(Subscription resource)
        {
            throw new NotSupportedException();
        }

        public Task<Subscription> Get(string name)
        {
            throw new NotSupportedException();
        }

        public Task<Subscription> Update(Subscription localVersion)
        {
            throw new NotSupportedException();
        }

        ///<inheritdoc />
        public async Task<IList<Subscription>> List()
        {
            var result = new List<Subscription>();
            try
            {
                await foreach (var subscription in _subscriptions.GetAllAsync().ConfigureAwait(false))
                {
                    var data = subscription.Data;
                    var merged = MergeWithOnPrem(data);
                    // Filtering happens after merging, so a record that MergeWithOnPrem just
                    // updated can still be left out of the result.
                    if (!merged.IsDeleted())
                    {
                        result.Add(merged);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while paging or merging discards the partial list and surfaces as
                // CloudOperationException.
                throw new CloudOperationException(ex.Message, ex);
            }

            return result;
        }
    }
}
