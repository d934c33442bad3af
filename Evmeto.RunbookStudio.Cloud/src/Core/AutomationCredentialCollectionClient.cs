/*
 * Manages Azure Automation credential assets through the Azure Resource Manager credential
 * collection by filling in the abstract create, get, list, update and delete steps of
 * AutomationCollectionClientBase. Create, get, list and update call the Azure SDK, check the
 * returned data with Ensure.Any.HasData, and fold it into a CredentialAsset model. Delete and
 * update both look the credential up by name before acting on it.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EnsureThat;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationCredentialCollectionClient
        : AutomationCollectionClientBase<CredentialAsset>
    {
        private readonly AutomationCredentialCollection _collection;

        public AutomationCredentialCollectionClient(
            CloudResource parent, 
            AutomationCredentialCollection collection,
            ICloudResourceStore cloudResourceStore)
            : base(parent, cloudResourceStore)
        {
            // A null collection is rejected here, so every Core method can use _collection without
            // its own check.
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }
        protected override async Task<CredentialAsset> CreateCore(CredentialAsset credential)
        {
            EnsureArg.IsNotNull(credential, nameof(credential));

            var creationData = credential.GetBuildCreateOrUpdateContent();

            // WaitUntil.Completed makes the await return only after Azure finishes the
            // create-or-update, so cloudVersion.Value holds the stored resource.
            var cloudVersion =
                await _collection.CreateOrUpdateAsync(
                    Azure.WaitUntil.Completed,
                    credential.Name,
                    creationData)
                    .ConfigureAwait(false);

            // The caller's own credential object receives the Azure data and is returned, rather
            // than a new instance.
            return credential.MergeWithDataFromAzure(Ensure.Any.HasData(cloudVersion.Value));
        }

        protected override async Task DeleteCore(CredentialAsset credential)
        {
            var cloudVersion = await _collection.GetAsync(credential.Name).ConfigureAwait(false);
            // WaitUntil.Started returns once Azure accepts the delete, so the credential may still
            // exist when this task completes.
            await cloudVersion.Value.DeleteAsync(Azure.WaitUntil.Started).ConfigureAwait(false);
        }

        protected override async Task<CredentialAsset> GetCore(string name)
        {
            var credential = await _collection.GetAsync(name).ConfigureAwait(false);
            // Unlike create and update, the base-class merge is used here because there is no
            // caller-supplied credential to merge into.
            return MergeWithDataFromAzure(Ensure.Any.HasData(credential.Value));
        }

        protected override async Task<IList<CredentialAsset>> ListCore()
        {
            var result = new List<CredentialAsset>();

            // Each credential is checked and merged in turn, so one failed HasData check ends the
            // whole list with no partial result.
            await foreach (var item in _collection.GetAllAsync().ConfigureAwait(false))
            {
                var localItem = MergeWithDataFromAzure(Ensure.Any.HasData(item));
                result.Add(localItem);
            }

            return result;
        }

        protected override async Task<CredentialAsset> UpdateCore(CredentialAsset source)
        {
            var patch = source.GetPatch();

            // The patch is applied to the resource as fetched by name, so a name Azure does not
            // know fails at this lookup before any update is sent.
            var azureResource = await _collection.GetAsync(source.Name).ConfigureAwait(false);
            var updatedResource = await azureResource.Value.UpdateAsync(patch).ConfigureAwait(false);
            return source.MergeWithDataFromAzure(Ensure.Any.HasData(updatedResource.Value));
        }

        protected override CredentialAsset CreateLocalCopy(string name)
        {
            // The new local model holds only the name and the parent resource's Id.
            return new CredentialAsset(name, Parent.Id);
        }
    }
}
