/*
 * Manages the webhooks of one Automation account. It fills in the create, delete, get, list and
 * update hooks that AutomationCollectionClientBase<Webhook> calls, and each new local Webhook is
 * bound to the parent account's Id. Writes build SDK content or a patch from the local model, send
 * it, and merge the data Azure returns back into that model. ListCore reuses cached local copies
 * that IsNotModified reports as current and fetches the rest in full, logging and skipping any
 * webhook that fails to load. Static properties compute the expiry window the portal allows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using EnsureThat;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationWebhookCollectionClient : AutomationCollectionClientBase<Webhook>
    {
        private readonly AutomationWebhookCollection _collection;

        public AutomationWebhookCollectionClient(
            AutomationAccount parent, 
            AutomationWebhookCollection collection,
            ICloudResourceStore cloudResourceStore) 
            : base(parent, cloudResourceStore)
        {
            // Null is rejected here so the Core methods can use _collection directly.
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        /// <summary>
        /// Gets the maximum date a webhook's expiry time can be set to when using the 
        /// portal.
        /// </summary>
        public static DateTimeOffset MaxWebhookExpiryTime
        {
            get
            {
                // The value is recomputed from the current UTC time on each read: it is brought to
                // the minute by ToNearestMinute, moved ten years ahead, then moved back one day,
                // giving ten years less a day from now.
                DateTimeOffset maxExpiry = DateTimeOffset.UtcNow
                    .ToNearestMinute()
                    .AddYears(10);

                // set 1 day before max to compenstate for any timezone differences.
                return maxExpiry.AddDays(-1);
            }
        }

        /// <summary>
        /// Gets the minimum date a webhook's expiry time can be set to when using the 
        /// portal.
        /// </summary>
        public static DateTimeOffset MinWebhookExpiryTime
        {
            get
            {
                // Recomputed on each read as ten minutes after the current UTC minute, so two
                // reads can return different values.
                return DateTimeOffset.UtcNow
                    .ToNearestMinute()
                    .AddMinutes(10);
            }
        }
        
        protected override Webhook CreateLocalCopy(string name)
        {
            // The webhook is created only as a local model tied to the parent account; nothing is
            // sent to Azure here.
            return new Webhook(name, Parent.Id);
        }

        /// <summary>
        /// Unlike DeleteCore and GetCore, this method and UpdateCore do not wrap failures, so SDK
        /// exceptions propagate as thrown.
        /// </summary>
        protected override async Task<Webhook> CreateCore(Webhook webhook)
        {
            AutomationWebhookCreateOrUpdateContent content = webhook.GetCreateOrUpdateContent();

            // CreateOrUpdate with WaitUntil.Completed returns only after the service finishes, and
            // the returned resource is checked by Ensure.Any.HasData before its data is merged
            // into the given webhook.
            var response = await _collection.CreateOrUpdateAsync(
                WaitUntil.Completed, webhook.Name, content).ConfigureAwait(false);

            return webhook.MergeWithDataFromAzure(Ensure.Any.HasData(response.Value));
        }

        protected override async Task DeleteCore(Webhook webhook)
        {
            try
            {
                // Deletion goes through the resource object, so the webhook is fetched by name
                // first; a failure in either call is wrapped in CloudOperationException.
                AutomationWebhookResource? cloudCopy =
                    (await _collection.GetAsync(webhook.Name).ConfigureAwait(false)).Value;

                await cloudCopy.DeleteAsync(WaitUntil.Completed)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        protected override async Task<Webhook> GetCore(string name)
        {
            try
            {
                Response<Azure.ResourceManager.Automation.AutomationWebhookResource>? cloudCopy =
                    await _collection.GetAsync(name).ConfigureAwait(false);

                // Uses the base class's MergeWithDataFromAzure, which takes only the Azure
                // resource, unlike CreateCore and UpdateCore, which merge into an existing local
                // Webhook.
                return MergeWithDataFromAzure(Ensure.Any.HasData(cloudCopy.Value));
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        protected override async Task<IList<Webhook>> ListCore()
        {
            var result = new List<Webhook>();
            await foreach (AutomationWebhookResource webhook in _collection.GetAllAsync().ConfigureAwait(false))
            {
                AutomationWebhookData? cloudCopy = webhook.Data;

                // A cached copy is returned as is only when IsNotModified accepts it; otherwise
                // the webhook falls through to a full fetch below.
                if (TryGetLocalCopy(cloudCopy.Name, out Webhook? localCopy))
                {
                    // If the webhook has been updated recently, or it's dirty, pull a full copy.
                    if (IsNotModified(localCopy!, cloudCopy))
                    {
                        result.Add(localCopy);
                        continue;
                    }
                }
                try
                {
                    // GetCore wraps failures, and the catch logs them and moves on, so one
                    // unreadable webhook is left out of the result instead of failing the whole
                    // list; errors from GetAllAsync itself are not caught.
                    localCopy = await GetCore(cloudCopy.Name);
                    result.Add(localCopy);
                }
                catch(Exception ex)
                {
                    AutomationCollectionClientBase.LogWarning(
                        "Failed to retrieve webhook " + cloudCopy.Name + ". " + ex.Message);
                }
            }

            return result;
        }

        protected override async Task<Webhook> UpdateCore(Webhook source)
        {
            // The patch is built from the local model and applied to a freshly fetched resource,
            // and the service's reply is merged back into source.
            AutomationWebhookPatch update = source.GetPatch();

            AutomationWebhookResource? cloudCopy =
                        (await _collection.GetAsync(source.Name)
                        .ConfigureAwait(false)).Value;

            Response<AutomationWebhookResource>? response = await cloudCopy.UpdateAsync(update)
                .ConfigureAwait(false);

            return source.MergeWithDataFromAzure(Ensure.Any.HasData(response.Value));
        }
    }
}
