// Stand-in for Azure.ResourceManager.Automation's AutomationConnectionCollection and
// AutomationConnectionResource: an account's connections: created with a connection type of the account and
// field values, listed, patched and deleted, kept in memory by the in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationConnectionCollection : ArmCollection
    {
        protected AutomationConnectionCollection() { }

        internal AutomationConnectionCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationConnectionResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationConnectionResource(Client, Account.Find(Account.Connections, "connection", name)));

        public virtual AsyncPageable<AutomationConnectionResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.Connections).Select(x => new AutomationConnectionResource(Client, x)));

        /// <summary>
        /// This stub ignores waitUntil and cancellationToken, which the library honors, and
        /// finishes the write before returning.
        /// </summary>
        public virtual Task<ArmOperation<AutomationConnectionResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string name, AutomationConnectionCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            var account = Account;
            account.Find(account.ConnectionTypes, "connection type", content.ConnectionType?.Name);
            var now = AutomationService.Now;
            var data = account.Put(account.Connections, name,
                () => new AutomationConnectionData(account.Child("connections", name)) { CreatedOn = now },
                d =>
                {
                    var c = content;
                    d.Description = c.Description;
                    d.ConnectionTypeName = c.ConnectionType?.Name;
                    d.FieldDefinitionValues = new Dictionary<string, string>(c.FieldDefinitionValues);
                    d.LastModifiedOn = now;
                });
            return Task.FromResult(Reply.Done(new AutomationConnectionResource(Client, data)));
        }
    }

    public class AutomationConnectionResource : ArmResource
    {
        private readonly AutomationConnectionData _data;

        protected AutomationConnectionResource() { }

        internal AutomationConnectionResource(ArmClient client, AutomationConnectionData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Null when made without data in this stub; the library's Data throws
        /// InvalidOperationException instead.
        /// </summary>
        public virtual AutomationConnectionData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Account.Remove(Account.Connections, "connection", Id.Name);
            return Task.FromResult(Reply.Done());
        }

        /// <summary>
        /// cancellationToken is ignored here, unlike in the library.
        /// </summary>
        public virtual Task<Response<AutomationConnectionResource>> UpdateAsync(AutomationConnectionPatch patch, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var data = account.Patch(account.Connections, "connection", Id.Name, d =>
            {
                d.Description = patch.Description ?? d.Description;
                var values = d.FieldDefinitionValues.ToDictionary(x => x.Key, x => x.Value);
                foreach (var value in patch.FieldDefinitionValues)
                    values[value.Key] = value.Value;
                d.FieldDefinitionValues = values;
                d.LastModifiedOn = AutomationService.Now;
            });
            return Reply.OkAsync(new AutomationConnectionResource(Client, data));
        }
    }
}
