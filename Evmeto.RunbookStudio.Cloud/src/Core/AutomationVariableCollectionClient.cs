/*
 * Maps the variables of one Azure Automation account onto the Azure SDK variable collection. Each
 * Core override sends its request through the collection passed to the constructor. Create and
 * update merge Azure's response into the caller's object. Get and list build their results with
 * the inherited MergeWithDataFromAzure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EnsureThat;
using Azure;
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Azure.ResourceManager.Automation;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationVariableCollectionClient : AutomationCollectionClientBase<VariableAsset>
    {
        /// <summary>
        /// This is the SDK collection that every Core override talks to; the constructor rejects
        /// null.
        /// </summary>
        private readonly AutomationVariableCollection _collection;

        public AutomationVariableCollectionClient(AutomationAccount parent, AutomationVariableCollection variableCollection, ICloudResourceStore cloudResourceStore)
            : base(parent, cloudResourceStore)
        {
            _collection = Ensure.Any.IsNotNull(variableCollection, nameof(variableCollection));
        }

        protected override VariableAsset CreateLocalCopy(string name)
        {
            // Ties the new asset to its parent account's Id; nothing is sent to Azure here.
            return new VariableAsset(name, Parent.Id);
        }

        protected override async Task<VariableAsset> CreateCore(VariableAsset localCopy)
        {
            var content = localCopy.GetCreateOrUpdateContent();
            // WaitUntil.Completed returns only after Azure finishes, so the response carries the
            // stored data that gets merged.
            var createResult = await _collection.CreateOrUpdateAsync(WaitUntil.Completed, localCopy.Name, content).ConfigureAwait(false);
            return localCopy.MergeWithDataFromAzure(createResult.Value.Data);
        }

        protected override async Task DeleteCore(VariableAsset localCopy)
        {
            // Delete needs the resource object, so a GET by name runs before the delete.
            AutomationVariableResource variable = (await _collection.GetAsync(localCopy.Name).ConfigureAwait(false)).Value;
            // WaitUntil.Started returns once Azure accepts the delete, so the variable may still
            // exist briefly afterwards.
            await variable.DeleteAsync(WaitUntil.Started).ConfigureAwait(false);
        }

        protected override async Task<VariableAsset> GetCore(string name)
        {
            AutomationVariableResource variable = (await _collection.GetAsync(name).ConfigureAwait(false)).Value;
            // HasData throws if the resource has no data, rather than merging null.
            return MergeWithDataFromAzure(Ensure.Any.HasData(variable).Data);
        }

        protected override async Task<IList<VariableAsset>> ListCore()
        {
            var results = new List<VariableAsset>();

            // GetAllAsync pages lazily, and every page is read before the list returns.
            await foreach (var listResult in _collection.GetAllAsync().ConfigureAwait(false))
            {
                var item = MergeWithDataFromAzure(listResult.Data);
                results.Add(item);
            }

            return results;
        }

        protected override async Task<VariableAsset> UpdateCore(VariableAsset source)
        {
            var content = source.GetPatch();
            // The patch goes through a resource freshly fetched by name, so an update costs two
            // calls.
            AutomationVariableResource variable = (await _collection.GetAsync(source.Name).ConfigureAwait(false)).Value;
            var updateResult = await variable.UpdateAsync(content).ConfigureAwait(false);
            return source.MergeWithDataFromAzure(updateResult.Value.Data);
        }

    }
}
