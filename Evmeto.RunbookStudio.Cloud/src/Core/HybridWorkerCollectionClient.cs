/*
 * Reads hybrid runbook worker groups of an Automation account from Azure Resource Manager and maps
 * them to HybridWorkerGroup models, while update and delete throw NotSupportedException. A get
 * returns the local copy when GetLocalCopy finds one, and otherwise builds a new model from the
 * Azure data. Listing walks GetAllAsync and, for each group without a local copy, issues a further
 * get by name.
 */
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EnsureThat;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class HybridWorkerCollectionClient
        : AutomationCollectionClientBase<HybridWorkerGroup>
    {
        private readonly HybridRunbookWorkerGroupCollection _collection;

        public HybridWorkerCollectionClient(
            AutomationAccount parent, 
            HybridRunbookWorkerGroupCollection collection,
            ICloudResourceStore cloudResourceStore)
            : base(parent, cloudResourceStore)
        {
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        protected override async Task<HybridWorkerGroup> GetCore(string name)
        {
            var response = await _collection.GetAsync(name).ConfigureAwait(false);
            // An existing local copy is returned unchanged here; Azure data is merged only into a
            // freshly created copy.
            return MergeWithLocalCopy(Ensure.Any.HasData(response.Value));
        }

        protected override async Task<IList<HybridWorkerGroup>> ListCore()
        {
            var result = new List<HybridWorkerGroup>();

            await foreach(var item in _collection.GetAllAsync().ConfigureAwait(false))
            {
                // Only item.Data is passed on, so each group that is not held locally costs a
                // second GetAsync call by name.
                var localCopy = await MergeWithGetAsync(item.Data).ConfigureAwait(false);
                result.Add(localCopy);
            }

            return result;
        }

        protected override HybridWorkerGroup CreateLocalCopy(string name)
        {
            return new HybridWorkerGroup(name, Parent.Id);
        }

        private async Task<HybridWorkerGroup> MergeWithGetAsync(Azure.ResourceManager.Automation.HybridRunbookWorkerGroupData cloudVersion)
        {
            var localCopy = GetLocalCopy(cloudVersion.Name);

            if (localCopy is null)
            {
                // GetCore repeats the local lookup, so it always reaches CreateLocalCopy plus
                // merge for this name.
                localCopy = await GetCore(cloudVersion.Name).ConfigureAwait(false); ;
            }

            return localCopy;
        }

        private HybridWorkerGroup MergeWithLocalCopy(HybridRunbookWorkerGroupData cloudVersion)
        {
            var localCopy = GetLocalCopy(cloudVersion.Name);
            return localCopy ?? CreateLocalCopy(cloudVersion.Name).MergeWithDataFromAzure(cloudVersion);
        }

        protected override Task DeleteCore(HybridWorkerGroup localCopy)
        {
            // Deleting worker groups is rejected before any Azure call is made.
            throw new NotSupportedException();
        }

        protected override Task<HybridWorkerGroup> UpdateCore(HybridWorkerGroup source)
        {
            throw new NotSupportedException();
        }
    }
}
