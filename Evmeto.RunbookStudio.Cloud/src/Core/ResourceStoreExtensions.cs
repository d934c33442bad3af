/*
 * Looks up stored cloud resources in an ICloudResourceStore using parent GUIDs and names taken
 * from ARM resource identifiers. Automation accounts are found as named children of their
 * subscription, and subscriptions by their GUID. Inputs are validated with EnsureThat before any
 * lookup, so bad ids throw rather than returning null.
 */
using Azure.Core;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public static class ResourceStoreExtensions
    {
        /// <summary>
        /// parentId must parse as a GUID or Ensure throws. The child is then looked up by name
        /// under that parent.
        /// </summary>
        public static T GetResourceByName<T>(this ICloudResourceStore source, string parentId, string name)
            where T : CloudResource
        {
            _ = Ensure.Any.IsNotNull(source, nameof(source));
            var guid = Ensure.String.IsGuid(parentId, nameof(parentId));

            return source.FindChildByName<T>(guid, name);
        }

        /// <summary>
        /// Returns false only when the lookup yields null. Invalid identifiers still throw from
        /// GetAutomationAccountById instead of returning false.
        /// </summary>
        public static bool TryGetResourceById(this ICloudResourceStore source, ResourceIdentifier resourceIdentifier, out AutomationAccount result)
        {
            result = source.GetAutomationAccountById(resourceIdentifier);
            return result != null;
        }

        public static AutomationAccount GetAutomationAccountById(this ICloudResourceStore source, ResourceIdentifier resourceIdentifier)
        {
            _ = Ensure.Any.IsNotNull(source, nameof(source));
            _ = Ensure.Any.IsNotNull(resourceIdentifier, nameof(resourceIdentifier));

            var subscriptionId = Ensure.String.IsGuid(resourceIdentifier.SubscriptionId, nameof(resourceIdentifier.SubscriptionId));
            var accountName = Ensure.String.IsNotNullOrEmpty(resourceIdentifier.Name, nameof(resourceIdentifier.Name));

            // The account is keyed only by subscription GUID and the identifier's last segment.
            // The resource group in the identifier plays no part in the lookup.
            return source.FindChildByName<AutomationAccount>(subscriptionId, accountName);
        }

        public static Subscription GetSubscriptionById(this ICloudResourceStore source, ResourceIdentifier resourceIdentifier)
        {
            _ = Ensure.Any.IsNotNull(source, nameof(source));
            _ = Ensure.Any.IsNotNull(resourceIdentifier, nameof(resourceIdentifier));

            // The subscription GUID is the store key here, and FindById is used rather than a name
            // lookup.
            var subscriptionId = Ensure.String.IsGuid(resourceIdentifier.SubscriptionId);

            return source.FindById<Subscription>(subscriptionId);
        }
    }
}
