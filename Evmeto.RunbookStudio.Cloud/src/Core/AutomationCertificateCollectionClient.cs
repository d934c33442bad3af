/*
 * Maps the certificate assets of an Azure Automation account onto the Azure SDK certificate
 * collection by overriding the base class's create, get, list, update and delete operations. Each
 * operation sends its request through the collection, or through a certificate resource first
 * looked up by name. It then merges the data Azure returns into a CertificateAsset, so callers see
 * the state the service reports.
 */
using Azure;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationCertificateCollectionClient : AutomationCollectionClientBase<CertificateAsset>
    {
        private readonly AutomationCertificateCollection _collection;

        public AutomationCertificateCollectionClient(CloudResource parent, AutomationCertificateCollection collection, ICloudResourceStore cloudResourceStore)
            : base(parent, cloudResourceStore)
        {
            // Rejects a null collection when the client is built rather than failing later on
            // first use.
            _collection = EnsureThat.Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        protected override async Task<CertificateAsset> CreateCore(CertificateAsset localCopy)
        {
            var createContent = localCopy.GetCreateOrUpdateContent();

            // WaitUntil.Completed returns only after the long-running operation finishes, so
            // result.Value holds the final certificate data.
            var result = await _collection.CreateOrUpdateAsync(WaitUntil.Completed, localCopy.Name, createContent).ConfigureAwait(false);

            // Merges into the caller's own local copy, whereas GetCore and ListCore merge through
            // the base-class MergeWithDataFromAzure.
            return localCopy.MergeWithDataFromAzure(EnsureThat.Ensure.Any.HasData(result.Value));
        }

        protected override CertificateAsset CreateLocalCopy(string name)
        {
            return new CertificateAsset(name, Parent.Id);
        }

        protected override async Task DeleteCore(CertificateAsset localCopy)
        {
            // Deleting needs a resource handle, so the certificate is fetched by name first.
            var item = await _collection.GetAsync(localCopy.Name).ConfigureAwait(false);

            await item.Value.DeleteAsync(WaitUntil.Completed).ConfigureAwait(false);
        }

        protected override async Task<CertificateAsset> GetCore(string name)
        {
            var result = await _collection.GetAsync(name).ConfigureAwait(false);

            return MergeWithDataFromAzure(EnsureThat.Ensure.Any.HasData(result.Value));
        }

        protected override async Task<IList<CertificateAsset>> ListCore()
        {
            var list = new List<CertificateAsset>();

            // The SDK fetches pages lazily as the loop advances. The list keeps the order in which
            // the service returns items.
            await foreach (AutomationCertificateResource item in _collection.GetAllAsync().ConfigureAwait(false))
            {
                var merged = MergeWithDataFromAzure(item.Data);
                list.Add(merged);
            }

            return list;
        }

        protected override async Task<CertificateAsset> UpdateCore(CertificateAsset source)
        {
            var patch = source.GetPatch();

            // Update also needs the resource handle. The patch is built from the source before
            // that lookup.
            var certificate = await _collection.GetAsync(source.Name).ConfigureAwait(false);

            var result = await certificate.Value.UpdateAsync(patch).ConfigureAwait(false);

            return source.MergeWithDataFromAzure(EnsureThat.Ensure.Any.HasData(result.Value));
        }
    }
}
