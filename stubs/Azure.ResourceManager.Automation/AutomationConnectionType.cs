// Stand-in for Azure.ResourceManager.Automation's AutomationConnectionTypeCollection and
// AutomationConnectionTypeResource: an account's connection types: the account's built-in types, read and
// listed, kept in memory by the in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationConnectionTypeCollection : ArmCollection
    {
        protected AutomationConnectionTypeCollection() { }

        internal AutomationConnectionTypeCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationConnectionTypeResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationConnectionTypeResource(Client, Account.Find(Account.ConnectionTypes, "connection type", name)));

        public virtual AsyncPageable<AutomationConnectionTypeResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.ConnectionTypes).Select(x => new AutomationConnectionTypeResource(Client, x)));
    }

    public class AutomationConnectionTypeResource : ArmResource
    {
        private readonly AutomationConnectionTypeData _data;

        protected AutomationConnectionTypeResource() { }

        internal AutomationConnectionTypeResource(ArmClient client, AutomationConnectionTypeData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Null when made without data in this stub; the library's Data throws
        /// InvalidOperationException instead.
        /// </summary>
        public virtual AutomationConnectionTypeData Data => _data;
    }
}
