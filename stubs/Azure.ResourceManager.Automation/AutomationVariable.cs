// Stand-in for Azure.ResourceManager.Automation's AutomationVariableCollection and
// AutomationVariableResource: an account's variables: created, listed, patched and deleted, kept in memory by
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
    public class AutomationVariableCollection : ArmCollection
    {
        protected AutomationVariableCollection() { }

        internal AutomationVariableCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationVariableResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationVariableResource(Client, Account.Find(Account.Variables, "variable", name)));

        public virtual AsyncPageable<AutomationVariableResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.Variables).Select(x => new AutomationVariableResource(Client, x)));

        /// <summary>
        /// Returns a completed operation whatever waitUntil is, and never reads cancellationToken,
        /// unlike the library, which honors both.
        /// </summary>
        public virtual Task<ArmOperation<AutomationVariableResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string name, AutomationVariableCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var now = AutomationService.Now;
            var data = account.Put(account.Variables, name,
                () => new AutomationVariableData(account.Child("variables", name)) { CreatedOn = now },
                d =>
                {
                    var c = content;
                    d.Description = c.Description;
                    d.IsEncrypted = c.IsEncrypted;
                    d.Value = c.Value;
                    d.LastModifiedOn = now;
                });
            return Task.FromResult(Reply.Done(new AutomationVariableResource(Client, data)));
        }
    }

    public class AutomationVariableResource : ArmResource
    {
        private readonly AutomationVariableData _data;

        protected AutomationVariableResource() { }

        internal AutomationVariableResource(ArmClient client, AutomationVariableData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Gives null for a resource made without data, unlike the library, whose Data getter
        /// throws InvalidOperationException when HasData is false.
        /// </summary>
        public virtual AutomationVariableData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Account.Remove(Account.Variables, "variable", Id.Name);
            return Task.FromResult(Reply.Done());
        }

        public virtual Task<Response<AutomationVariableResource>> UpdateAsync(AutomationVariablePatch patch, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var data = account.Patch(account.Variables, "variable", Id.Name, d =>
            {
                d.Description = patch.Description ?? d.Description;
                d.Value = patch.Value ?? d.Value;
                d.LastModifiedOn = AutomationService.Now;
            });
            return Reply.OkAsync(new AutomationVariableResource(Client, data));
        }
    }
}
