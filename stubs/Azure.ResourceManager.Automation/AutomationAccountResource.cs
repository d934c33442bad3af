// Stand-in for Azure.ResourceManager.Automation's AutomationAccountResource: one automation account of
// the in-process service, with the collections of its resources, its jobs and webhook URI generation.
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;

namespace Azure.ResourceManager.Automation
{
    public class AutomationAccountResource : ArmResource
    {
        private readonly AutomationAccountData _data;

        protected AutomationAccountResource() { }

        internal AutomationAccountResource(ArmClient client, AutomationAccountData data) : base(client, data.Id)
        {
            _data = data;
        }

        internal AutomationAccountResource(ArmClient client, ResourceIdentifier id) : base(client, id) { }

        public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string automationAccountName)
            => new ResourceIdentifier($"/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Automation/automationAccounts/{automationAccountName}");

        public virtual bool HasData => _data != null;

        /// <summary>The account's data, or null for a resource made from its identifier alone.</summary>
        public virtual AutomationAccountData Data => _data;

        public virtual AutomationCertificateCollection GetAutomationCertificates() => new AutomationCertificateCollection(Client, Id);

        public virtual AutomationConnectionCollection GetAutomationConnections() => new AutomationConnectionCollection(Client, Id);

        public virtual AutomationConnectionTypeCollection GetAutomationConnectionTypes() => new AutomationConnectionTypeCollection(Client, Id);

        public virtual AutomationCredentialCollection GetAutomationCredentials() => new AutomationCredentialCollection(Client, Id);

        public virtual AutomationJobScheduleCollection GetAutomationJobSchedules() => new AutomationJobScheduleCollection(Client, Id);

        public virtual AutomationRunbookCollection GetAutomationRunbooks() => new AutomationRunbookCollection(Client, Id);

        public virtual AutomationScheduleCollection GetAutomationSchedules() => new AutomationScheduleCollection(Client, Id);

        public virtual AutomationVariableCollection GetAutomationVariables() => new AutomationVariableCollection(Client, Id);

        public virtual AutomationWebhookCollection GetAutomationWebhooks() => new AutomationWebhookCollection(Client, Id);

        public virtual HybridRunbookWorkerGroupCollection GetHybridRunbookWorkerGroups() => new HybridRunbookWorkerGroupCollection(Client, Id);

        public virtual AutomationJobCollection GetAutomationJobs() => new AutomationJobCollection(Client, Id);

        /// <summary>A new webhook address of the account's region, carrying a random token.</summary>
        public virtual Task<Response<string>> GenerateUriWebhookAsync(CancellationToken cancellationToken = default)
        {
            AutomationService.Account(Id);
            var token = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(token);
            }

            // The library asks the service for this address; this stub builds it locally, with the
            // token's bytes as unpadded URL-safe base64, and ignores cancellationToken.
            var text = Convert.ToBase64String(token).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Reply.OkAsync($"https://{Guid.NewGuid():D}.webhook.{AutomationService.Region}.azure-automation.net/webhooks?token={text}");
        }
    }
}
