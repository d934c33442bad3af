/*
 * Exposes the connection types under a parent Automation resource through the Azure SDK
 * collection, for reading only: get and list are implemented, while delete and update throw
 * NotSupportedException. Listing mirrors the connection client, reusing a local copy when one
 * exists and is reported unmodified, fetching the rest by name, and logging and skipping any that
 * fail.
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
    public sealed class AutomationConnectionTypeCollectionClient : AutomationCollectionClientBase<ConnectionTypeAsset>
    {
        private readonly AutomationConnectionTypeCollection _collection;

        public AutomationConnectionTypeCollectionClient(CloudResource parent, AutomationConnectionTypeCollection collection, ICloudResourceStore cloudResourceStore)
            : base(parent, cloudResourceStore)
        {
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }


        protected override async Task<ConnectionTypeAsset> GetCore(string name)
        {
            var result = await _collection.GetAsync(name).ConfigureAwait(false);
            // The SDK result is passed through the base merge step, so callers receive the local
            // model, not the Azure resource.
            return MergeWithDataFromAzure(Ensure.Any.HasData(result.Value));
        }

        protected override async Task<IList<ConnectionTypeAsset>> ListCore()
        {
            var localConnections = new List<ConnectionTypeAsset>();

            await foreach (var cloudCopy in _collection.GetAllAsync().ConfigureAwait(false))
            {
                if (TryGetLocalCopy(cloudCopy.Data.Name, out var local) && IsNotModified(local, cloudCopy.Data))
                {
                    localConnections.Add(local);
                    continue;
                }

                // A failed fetch drops only this connection type from the result, and the loop
                // continues with the next one listed.
                try
                {
                    var details = await GetCore(cloudCopy.Data.Name);
                    localConnections.Add(details);
                }
                catch (Exception ex)
                {
                    LogWarning($"Failed to retreive automation connection type {cloudCopy.Data.Name}. {ex.Message}");
                }
            }

            return localConnections;
        }

        protected override Task DeleteCore(ConnectionTypeAsset localCopy)
        {
            // Connection types here can be read but not removed, so callers of the base delete get
            // this exception.
            throw new NotSupportedException();
        }

        protected override Task<ConnectionTypeAsset> UpdateCore(ConnectionTypeAsset source)
        {
            throw new NotSupportedException();
        }

        protected override ConnectionTypeAsset CreateLocalCopy(string name)
        {
            return new ConnectionTypeAsset(name, Parent.Id);
        }
    }
}
