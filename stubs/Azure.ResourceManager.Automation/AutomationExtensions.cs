// Stand-in for Azure.ResourceManager.Automation's AutomationExtensions: the ArmClient and
// SubscriptionResource extension methods that Evmeto.RunbookStudio.Cloud calls to reach automation resources.
using System.Linq;
using System.Threading;
using Azure.Core;
using Azure.ResourceManager.Resources;

namespace Azure.ResourceManager.Automation
{
    public static class AutomationExtensions
    {
        /// <summary>
        /// The library throws ArgumentException when id is not of this resource type; this stub,
        /// like the two methods below, accepts any identifier.
        /// </summary>
        public static AutomationAccountResource GetAutomationAccountResource(this ArmClient client, ResourceIdentifier id)
            => client.GetResourceClient(() => new AutomationAccountResource(client, id));

        public static AutomationRunbookResource GetAutomationRunbookResource(this ArmClient client, ResourceIdentifier id)
            => client.GetResourceClient(() => new AutomationRunbookResource(client, id));

        public static AutomationJobResource GetAutomationJobResource(this ArmClient client, ResourceIdentifier id)
            => client.GetResourceClient(() => new AutomationJobResource(client, id));

        /// <summary>The automation accounts of the stand-in service under this subscription.</summary>
        public static AsyncPageable<AutomationAccountResource> GetAutomationAccountsAsync(this SubscriptionResource subscriptionResource, CancellationToken cancellationToken = default)
        {
            var client = subscriptionResource.GetCachedClient(x => new ClientHolder(x)).Client;
            return Reply.Pages(() => AutomationService.AccountsOf(subscriptionResource.Id.SubscriptionId)
                .Select(x => new AutomationAccountResource(client, x.Data)));
        }

        private sealed class ClientHolder
        {
            public ClientHolder(ArmClient client) { Client = client; }
            public ArmClient Client { get; }
        }
    }
}
