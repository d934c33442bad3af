// Stand-in for Azure.ResourceManager.Automation's AutomationWebhookCollection and AutomationWebhookResource:
// an account's webhooks: created for a runbook of the account, listed, patched and deleted, kept in memory by
// the in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationWebhookCollection : ArmCollection
    {
        protected AutomationWebhookCollection() { }

        internal AutomationWebhookCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationWebhookResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationWebhookResource(Client, Account.Find(Account.Webhooks, "webhook", name)));

        public virtual AsyncPageable<AutomationWebhookResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.Webhooks).Select(x => new AutomationWebhookResource(Client, x)));

        /// <summary>
        /// Returns a completed operation whatever waitUntil is, and never reads cancellationToken,
        /// unlike the library, which can return before completion and passes the token to its
        /// requests.
        /// </summary>
        public virtual Task<ArmOperation<AutomationWebhookResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string name, AutomationWebhookCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            var account = Account;
            account.Find(account.Runbooks, "runbook", content.RunbookName);
            var now = AutomationService.Now;
            var data = account.Put(account.Webhooks, name,
                () => new AutomationWebhookData(account.Child("webhooks", name)) { CreatedOn = now },
                d =>
                {
                    var c = content;
                    d.IsEnabled = c.IsEnabled;
                    d.ExpireOn = c.ExpireOn;
                    d.RunbookName = c.RunbookName;
                    d.RunOn = c.RunOn;
                    d.Parameters.Clear();
                    foreach (var parameter in c.Parameters)
                        d.Parameters[parameter.Key] = parameter.Value;
                    d.LastModifiedOn = now;
                });
            return Task.FromResult(Reply.Done(new AutomationWebhookResource(Client, data)));
        }
    }

    public class AutomationWebhookResource : ArmResource
    {
        private readonly AutomationWebhookData _data;

        protected AutomationWebhookResource() { }

        internal AutomationWebhookResource(ArmClient client, AutomationWebhookData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Gives null for a resource made without data, unlike the library, whose Data getter
        /// throws InvalidOperationException when HasData is false.
        /// </summary>
        public virtual AutomationWebhookData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Account.Remove(Account.Webhooks, "webhook", Id.Name);
            return Task.FromResult(Reply.Done());
        }

        public virtual Task<Response<AutomationWebhookResource>> UpdateAsync(AutomationWebhookPatch patch, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var data = account.Patch(account.Webhooks, "webhook", Id.Name, d =>
            {
                d.IsEnabled = patch.IsEnabled ?? d.IsEnabled;
                d.RunOn = patch.RunOn;
                d.Parameters.Clear();
                foreach (var parameter in patch.Parameters)
                    d.Parameters[parameter.Key] = parameter.Value;
                d.LastModifiedOn = AutomationService.Now;
            });
            return Reply.OkAsync(new AutomationWebhookResource(Client, data));
        }
    }
}
