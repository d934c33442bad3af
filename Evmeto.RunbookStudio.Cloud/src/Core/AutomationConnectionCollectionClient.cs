/*
 * Exposes the connection assets under a parent Automation resource through the Azure SDK
 * collection, filling in the Core hooks of the shared base class for create, get, list, update and
 * delete. Results from Azure pass through a merge step before being returned. Listing reuses
 * unchanged local copies, fetches the rest by name, and logs and skips any that fail instead of
 * aborting.
 */
using Azure;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationConnectionCollectionClient : AutomationCollectionClientBase<ConnectionAsset>
    {
        private readonly AutomationConnectionCollection _collection;

        public AutomationConnectionCollectionClient(CloudResource parent, AutomationConnectionCollection collection, ICloudResourceStore cloudResourceStore)
            : base(parent, cloudResourceStore)
        {
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        protected override async Task<ConnectionAsset> CreateCore(ConnectionAsset connection)
        {
            var content = connection.GetCreateOrUpdateContent();
            // WaitUntil.Completed holds the call until Azure finishes, so created.Value is the
            // stored resource, which is merged back into the passed-in connection.
            var created = await _collection.CreateOrUpdateAsync(WaitUntil.Completed, connection.Name, content).ConfigureAwait(false);
            return connection.MergeWithDataFromAzure(Ensure.Any.HasData(created.Value));
        }

        protected override ConnectionAsset CreateLocalCopy(string name)
        {
            return new ConnectionAsset(name, Parent.Id);
        }

        protected override async Task DeleteCore(ConnectionAsset connection)
        {
            var asset = await _collection.GetAsync(connection.Name).ConfigureAwait(false);
            // WaitUntil.Started returns once Azure accepts the delete, so the connection may still
            // be listed briefly after this task completes.
            await asset.Value.DeleteAsync(WaitUntil.Started).ConfigureAwait(false);
        }

        protected override async Task<ConnectionAsset> GetCore(string name)
        {
            Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            var asset = await _collection.GetAsync(name).ConfigureAwait(false);
            return MergeWithDataFromAzure(Ensure.Any.HasData(asset.Value));
        }

        protected override async Task<IList<ConnectionAsset>> ListCore()
        {
            var localConnections = new List<ConnectionAsset>();

            await foreach (var cloudConnection in _collection.GetAllAsync().ConfigureAwait(false))
            {
                // A local copy is reused only when one exists and IsNotModified accepts it against
                // the listed Azure data; otherwise the full asset is fetched by name.
                if (TryGetLocalCopy(cloudConnection.Data.Name, out var local) && IsNotModified(local, cloudConnection.Data))
                {
                    localConnections.Add(local);
                    continue;
                }

                try
                {
                    var details = await GetCore(cloudConnection.Data.Name);
                    localConnections.Add(details);
                }
                catch (Exception ex)
                {
                    LogWarning($"Failed to retrieve automation connection {cloudConnection.Data.Name}. {ex.Message}");
                }
            }

            return localConnections;
        }

        protected override async Task<ConnectionAsset> UpdateCore(ConnectionAsset source)
        {
            var updateContent = source.GetPatch();
            // The patch is applied through the resource handle, so the asset is read first; a
            // missing name fails at GetAsync before any update is sent.
            var asset = await _collection.GetAsync(source.Name).ConfigureAwait(false);
            var result = await asset.Value.UpdateAsync(updateContent).ConfigureAwait(false);
            return source.MergeWithDataFromAzure(Ensure.Any.HasData(result.Value));
        }
    }
}
