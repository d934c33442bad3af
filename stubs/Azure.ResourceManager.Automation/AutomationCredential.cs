// Stand-in for Azure.ResourceManager.Automation's AutomationCredentialCollection and
// AutomationCredentialResource: an account's credentials: created, listed, patched and deleted; the password
// is kept but never returned; all kept in memory by the in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationCredentialCollection : ArmCollection
    {
        protected AutomationCredentialCollection() { }

        internal AutomationCredentialCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationCredentialResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationCredentialResource(Client, Account.Find(Account.Credentials, "credential", name)));

        public virtual AsyncPageable<AutomationCredentialResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.Credentials).Select(x => new AutomationCredentialResource(Client, x)));

        /// <summary>
        /// This stub ignores waitUntil and cancellationToken, which the library honors, and
        /// finishes the write before returning.
        /// </summary>
        public virtual Task<ArmOperation<AutomationCredentialResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string name, AutomationCredentialCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var now = AutomationService.Now;
            var data = account.Put(account.Credentials, name,
                () => new AutomationCredentialData(account.Child("credentials", name)) { CreatedOn = now },
                d =>
                {
                    var c = content;
                    d.Description = c.Description;
                    d.UserName = c.UserName;
                    account.Passwords[name] = c.Password;
                    d.LastModifiedOn = now;
                });
            return Task.FromResult(Reply.Done(new AutomationCredentialResource(Client, data)));
        }
    }

    public class AutomationCredentialResource : ArmResource
    {
        private readonly AutomationCredentialData _data;

        protected AutomationCredentialResource() { }

        internal AutomationCredentialResource(ArmClient client, AutomationCredentialData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Null when made without data in this stub; the library's Data throws
        /// InvalidOperationException instead.
        /// </summary>
        public virtual AutomationCredentialData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Account.Remove(Account.Credentials, "credential", Id.Name);
            return Task.FromResult(Reply.Done());
        }

        public virtual Task<Response<AutomationCredentialResource>> UpdateAsync(AutomationCredentialPatch patch, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var data = account.Patch(account.Credentials, "credential", Id.Name, d =>
            {
                d.Description = patch.Description ?? d.Description;
                d.UserName = patch.UserName ?? d.UserName;
                if (patch.Password != null)
                    account.Passwords[Id.Name] = patch.Password;
                d.LastModifiedOn = AutomationService.Now;
            });
            return Reply.OkAsync(new AutomationCredentialResource(Client, data));
        }
    }
}
