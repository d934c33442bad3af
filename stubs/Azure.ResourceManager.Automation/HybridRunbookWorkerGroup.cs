// Stand-in for Azure.ResourceManager.Automation's HybridRunbookWorkerGroupCollection and
// HybridRunbookWorkerGroupResource: an account's hybrid runbook worker groups, read and listed (the stand-in
// has no workers, so the list is empty), kept in memory by the in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class HybridRunbookWorkerGroupCollection : ArmCollection
    {
        protected HybridRunbookWorkerGroupCollection() { }

        internal HybridRunbookWorkerGroupCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<HybridRunbookWorkerGroupResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new HybridRunbookWorkerGroupResource(Client, Account.Find(Account.HybridWorkerGroups, "hybrid runbook worker group", name)));

        public virtual AsyncPageable<HybridRunbookWorkerGroupResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.HybridWorkerGroups).Select(x => new HybridRunbookWorkerGroupResource(Client, x)));
    }

    public class HybridRunbookWorkerGroupResource : ArmResource
    {
        private readonly HybridRunbookWorkerGroupData _data;

        protected HybridRunbookWorkerGroupResource() { }

        internal HybridRunbookWorkerGroupResource(ArmClient client, HybridRunbookWorkerGroupData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Gives null for a resource made without data, unlike the library, whose Data getter
        /// throws InvalidOperationException when HasData is false.
        /// </summary>
        public virtual HybridRunbookWorkerGroupData Data => _data;
    }
}
