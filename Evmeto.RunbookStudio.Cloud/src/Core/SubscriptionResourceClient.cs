/*
 * Lists the automation accounts under one Azure subscription and reconciles each with the local
 * cloud resource store. GetAutomationAccounts pages through the subscription, Merge reuses the
 * stored account or fills a stored or new one from the Azure data, and any failure is rethrown as
 * CloudOperationException. Unlike subscription listing, nothing is filtered out.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Resources;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class SubscriptionResourceClient : ISubscriptionResourceClient
    {
        private readonly ICloudResourceStore _cloudResourceStore;
        private readonly SubscriptionResource _subscription;

        public SubscriptionResourceClient(SubscriptionResource subscription, ICloudResourceStore cloudResourceStore)
        {
            _subscription = Ensure.Any.IsNotNull(subscription, nameof(subscription));
            _cloudResourceStore = Ensure.Any.IsNotNull(cloudResourceStore, nameof(cloudResourceStore));
            // The constructor throws unless the resource id carries a subscription id that parses
            // as a GUID; that value becomes the owner of newly created accounts.
            SubscriptionId = Ensure.String.IsGuid(subscription.Id.SubscriptionId);
        }

        public Guid SubscriptionId { get; }

        ///<inheritdoc />
        public async Task<IList<AutomationAccount>> GetAutomationAccounts()
        {
            var result = new List<AutomationAccount>();

            try
            {
                await foreach (var account in _subscription.GetAutomationAccountsAsync().ConfigureAwait(false))
                {
                    var automationAccount = Merge(account.Data);
                    result.Add(automationAccount);
                }
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }

            return result;
        }

        private AutomationAccount Merge(AutomationAccountData cloudVersion)
        {
            // The cloud timestamp goes through ToUniversalTimeWithoutMilliseconds before
            // comparison; a missing timestamp stays null.
            var cloudModifiedTime = cloudVersion.LastModifiedOn is null ? null as DateTimeOffset? : cloudVersion.LastModifiedOn.Value.ToUniversalTimeWithoutMilliseconds();
            // The stored copy is reused only if it exists, its CloudModifiedTime equals the cloud
            // time and it has a location; for example, both times null with a non-empty location
            // returns the stored copy unchanged, while an empty location forces a refresh.
            if (_cloudResourceStore.TryGetResourceById(cloudVersion.Id, out AutomationAccount localOnlyCopy)
                && (cloudModifiedTime == localOnlyCopy.CloudModifiedTime)
                && localOnlyCopy.Location.IsNotNullOrEmpty())
            {
                return localOnlyCopy;
            }

            // If no stored copy was found, a new account is named from the last segment of the
            // resource id.
            localOnlyCopy = localOnlyCopy ?? new AutomationAccount(cloudVersion.Id.Name, SubscriptionId);

            return localOnlyCopy.MergeWithDataFromAzure(cloudVersion);
        }
    }
}
