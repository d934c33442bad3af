/*
 * Maps an Azure Automation runbook collection onto local RunbookAsset objects for reading,
 * creating, updating, publishing, deleting and listing runbooks. All cloud calls go through the
 * injected collection. Results are merged into local copies held by the base class, and GetCore
 * and ListCore both go through MergeWithDataFromAzure for that merge. Create and update write the
 * runbook's metadata first and upload the draft script second, so the draft is replaced only on a
 * runbook that already exists. The public content and publish methods wrap any exception in
 * CloudOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using NLog;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationRunbookCollectionClient : AutomationCollectionClientBase<RunbookAsset>, IAutomationRunbookCollectionClient
    {
        /// <summary>
        /// The only route to the cloud runbooks; the constructor rejects null.
        /// </summary>
        private readonly AutomationRunbookCollection _collection;
        public AutomationRunbookCollectionClient(CloudResource parent, AutomationRunbookCollection collection, ICloudResourceStore cloudResourceStore) : base(parent, cloudResourceStore)
        {
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        /// <summary>
        /// Looks the runbook up by name, then reads its published script as text; a missing runbook
        /// or any other failure surfaces as CloudOperationException with the original as inner
        /// exception.
        /// </summary>
        public async Task<string> GetRunbookContent(string runbookName)
        {
            try
            {
                var resource = await _collection.GetAsync(runbookName).ConfigureAwait(false);
                return await resource.Value.GetContentAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new CloudOperationException(e.Message, e);
            }
        }

        /// <summary>
        /// Same lookup as GetRunbookContent, but returns the draft script instead of the published
        /// one.
        /// </summary>
        public async Task<string> GetRunbookDraftContent(string runbookName)
        {
            try
            {
                var resource = await _collection.GetAsync(runbookName).ConfigureAwait(false);
                return await resource.Value.GetContentRunbookDraftAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new CloudOperationException(e.Message, e);
            }
        }

        public async Task<RunbookAsset> PublishRunbook(RunbookAsset sourceRunbook)
        {
            Ensure.Any.IsNotNull(sourceRunbook, nameof(sourceRunbook));

            try
            {
                var azResource = await _collection.GetAsync(sourceRunbook.Name);
                await azResource.Value.PublishAsync(Azure.WaitUntil.Completed);

                // Read again after publishing, because the earlier response holds the state from
                // before the publish.
                azResource = await _collection.GetAsync(sourceRunbook.Name);

                var updatedRunbook = sourceRunbook.MergeWithDataFromAzure(Ensure.Any.HasData(azResource.Value));
                // The published script is now the draft just published, so it is copied locally
                // instead of being downloaded.
                updatedRunbook.Content = updatedRunbook.Draft.Content;

                return updatedRunbook.MarkAsSynchronized();
            }
            catch (Exception e)
            {
                throw new CloudOperationException(e.Message, e);
            }
        }

        protected override async Task<RunbookAsset> CreateCore(RunbookAsset source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            // Request bodies for create and update are built by the parent automation account's
            // local copy, found by Parent.Id.
            var automationAccount = GetLocalCopy<AutomationAccount>(Parent.Id);
            var content = automationAccount.GetCreateOrUpdateContent(source);
            var azResource = await _collection.CreateOrUpdateAsync(Azure.WaitUntil.Completed, source.Name, content).ConfigureAwait(false);

            var resource = azResource.Value;

            // The script is not part of the create request; it is uploaded as a second call once
            // the runbook exists.
            var draftContentStream = source.Draft.Content.Value.GenerateStream();
            await resource.ReplaceContentRunbookDraftAsync(Azure.WaitUntil.Completed, draftContentStream).ConfigureAwait(false);

            var data = Ensure.Any.HasData(resource);
            var result = source.MergeWithDataFromAzure(data);

            // When the create response carries no draft, the draft is fetched separately so the
            // local draft still receives the cloud's fields.
            var resourceDraft = data.Draft ?? (AutomationRunbookDraft)await resource.GetRunbookDraftAsync().ConfigureAwait(false);
            result.Draft.MergeWithDataFromAzure(resourceDraft);

            return result;
        }

        protected override RunbookAsset CreateLocalCopy(string name)
        {
            return new RunbookAsset(name, Parent.Id);
        }

        protected override async Task DeleteCore(RunbookAsset runbook)
        {
            var resource = await _collection.GetAsync(runbook.Name).ConfigureAwait(false);
            // WaitUntil.Started returns once the delete is accepted, not when it has finished.
            await resource.Value.DeleteAsync(Azure.WaitUntil.Started).ConfigureAwait(false);
        }

        protected override async Task<RunbookAsset> GetCore(string name)
        {
            var reponse = await _collection.GetAsync(name).ConfigureAwait(false);
            return await MergeWithDataFromAzure(reponse.Value).ConfigureAwait(false);
        }

        protected override async Task<IList<RunbookAsset>> ListCore()
        {
            var result = new List<RunbookAsset>();
            // A runbook that fails to merge is logged and skipped, so one bad runbook shortens the
            // list instead of failing the whole call.
            await foreach (var resource in _collection.GetAllAsync().ConfigureAwait(false))
            {
                try
                {
                    var runbook = await MergeWithDataFromAzure(resource).ConfigureAwait(false);
                    result.Add(runbook);
                }
                catch (Exception e)
                {
                    LogWarning($"Failed to retrieve automation runbook {resource.Data.Name}. {e.Message}");
                }
            }

            return result;
        }

        protected override async Task<RunbookAsset> UpdateCore(RunbookAsset source)
        {
            var automationAccount = GetLocalCopy<AutomationAccount>(Parent.Id);
            var patch = automationAccount.GetPatch(source);

            var resource = await _collection.GetAsync(source.Name).ConfigureAwait(false);

            await resource.Value.UpdateAsync(patch).ConfigureAwait(false);

            var updatedStream = source.Draft.Content.Value.GenerateStream();
            await resource.Value.ReplaceContentRunbookDraftAsync(Azure.WaitUntil.Completed, updatedStream);

            // Returns a fresh read so the result shows both the patch and the new draft.
            return await GetCore(source.Name);
        }

        private static async Task<RunbookDraft> GetRunbookDraft(AutomationRunbookResource resource)
        {
            var draft = (AutomationRunbookDraft)await resource.GetRunbookDraftAsync().ConfigureAwait(false);
            return new RunbookDraft().MergeWithDataFromAzure(draft);
        }

        /// <summary>
        /// Returns the local copy brought up to date with the cloud. The runbook is fetched again
        /// only when no local copy exists or IsModified reports a change, and its published script
        /// is read only when IsPublished is true. Draft content is downloaded only when the draft's
        /// CloudModifiedTime differs from the local draft's; the new draft then replaces the local
        /// one and the copy is marked ModifiedInCloud.
        /// </summary>
        private async Task<RunbookAsset> MergeWithDataFromAzure(AutomationRunbookResource resource)
        {
            var data = Ensure.Any.HasData(resource);
            var name = data.Name;

            if (!TryGetLocalCopy(data.Name, out var localCopy) ||
                IsModified(localCopy, data))
            {
                var response = await _collection.GetAsync(data.Name).ConfigureAwait(false);
                resource = response.Value;
                data = Ensure.Any.HasData(resource);

                localCopy = localCopy ?? CreateLocalCopy(name);

                localCopy = localCopy.MergeWithDataFromAzure(data);

                if (data.IsPublished())
                {
                    string content = await resource.GetContentAsync().ConfigureAwait(false);

                    localCopy.Content = content;
                }
            }

            if (!data.HasDraft())
            {
                return localCopy;
            }

            var cloudDraft = data.Draft?.ToOnPrem() ?? await GetRunbookDraft(resource);
            var localDraftModifiedTime = localCopy.Draft.CloudModifiedTime;
            var azureDraftModifiedTime = cloudDraft.CloudModifiedTime;

            // Equal times mean the local draft is current, so the draft download is skipped and
            // the sync status is left as it was.
            if (localDraftModifiedTime == azureDraftModifiedTime)
            {
                return localCopy;
            }

            string draftContent = await resource.GetContentRunbookDraftAsync().ConfigureAwait(false);
            cloudDraft.Content = draftContent;

            localCopy.Draft = cloudDraft;

            localCopy.SyncStatus = SyncStatus.ModifiedInCloud;

            return localCopy;
        }
    }
}
