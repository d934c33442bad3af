/*
 * Manages the Automation schedules under one parent cloud resource by filling in the base client's
 * create, get, list, update and delete hooks with calls on the Azure schedule collection. Outgoing
 * requests are built from a ScheduleAsset, and each Azure reply is merged back into an asset.
 * Listing reuses cached local copies when Azure reports them unchanged and fetches the rest one by
 * one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure.ResourceManager.Automation;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationScheduleCollectionClient : AutomationCollectionClientBase<ScheduleAsset>
    {
        private readonly AutomationScheduleCollection _collection;

        public AutomationScheduleCollectionClient(CloudResource parent, AutomationScheduleCollection collection, ICloudResourceStore cloudResourceStore)  : base(parent, cloudResourceStore)
        {
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        protected override async Task<ScheduleAsset> CreateCore(ScheduleAsset schedule)
        {
            var createOrUpdateContent = schedule.GetCreateOrUpdateContent();
            // WaitUntil.Started lets the call return once Azure accepts the request, and the reply
            // data is then read from the operation.
            var operation = await _collection.CreateOrUpdateAsync(Azure.WaitUntil.Started, schedule.Name, createOrUpdateContent).ConfigureAwait(false);
            return schedule.MergeWithDataFromAzure(Ensure.Any.HasData(operation.Value));
        }

        protected override ScheduleAsset CreateLocalCopy(string name)
        {
            // A new local copy is tied to this client's parent through Parent.Id.
            return new ScheduleAsset(name, Parent.Id);
        }

        protected override async Task DeleteCore(ScheduleAsset schedule)
        {
            var resource = await _collection.GetAsync(schedule.Name).ConfigureAwait(false);
            // WaitUntil.Completed makes the delete wait until Azure finishes removing the
            // schedule.
            await resource.Value.DeleteAsync(Azure.WaitUntil.Completed).ConfigureAwait(false); ;
        }

        protected override async Task<ScheduleAsset> GetCore(string name)
        {
            var value = await _collection.GetAsync(name).ConfigureAwait(false);
            return MergeWithDataFromAzure(Ensure.Any.HasData(value));
        }

        protected override async Task<IList<ScheduleAsset>> ListCore()
        {
            var returnValue = new List<ScheduleAsset>();

            await foreach (var schedule in _collection.GetAllAsync().ConfigureAwait(false))
            {
                Azure.ResourceManager.Automation.AutomationScheduleData data = schedule.Data;
                // A cached copy is reused only when it exists and is unmodified; a missing or
                // changed copy gets a full fetch.
                if (TryGetLocalCopy(data.Name, out var localCopy) && IsNotModified(localCopy, data))
                {
                    returnValue.Add(localCopy);
                    continue;
                }

                try
                {
                    // Each schedule that is refetched costs one extra GetAsync request.
                    var refreshed = await GetCore(data.Name);
                    returnValue.Add(refreshed);
                }
                catch (Exception ex)
                {
                    AutomationCollectionClientBase.LogWarning($"Failed to retrieve automation schedule {data.Name}. {ex.Message}");
                }
            }

            return returnValue;
        }

        protected override async Task<ScheduleAsset> UpdateCore(ScheduleAsset source)
        {
            // The update is sent through the fetched resource, so a schedule that does not exist
            // fails here before any patch is sent.
            var schedule = await _collection.GetAsync(source.Name).ConfigureAwait(false);
            var updateContent = source.GetPatch();
            var response = await schedule.Value.UpdateAsync(updateContent).ConfigureAwait(false);

            return source.MergeWithDataFromAzure(Ensure.Any.HasData(response.Value));
        }
    }
}
