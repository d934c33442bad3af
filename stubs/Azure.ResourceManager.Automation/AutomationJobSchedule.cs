// Stand-in for Azure.ResourceManager.Automation's AutomationJobScheduleCollection and
// AutomationJobScheduleResource: links of a schedule to a runbook of an account, keyed by a GUID,
// created, read, listed and deleted in the in-process service.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationJobScheduleCollection : ArmCollection
    {
        protected AutomationJobScheduleCollection() { }

        internal AutomationJobScheduleCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationJobScheduleResource>> GetAsync(Guid jobScheduleId, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationJobScheduleResource(Client, Account.Find(Account.JobSchedules, "job schedule", jobScheduleId.ToString("D"))));

        /// <summary>
        /// filter is ignored here, so every job schedule comes back; the library passes it to the
        /// service.
        /// </summary>
        public virtual AsyncPageable<AutomationJobScheduleResource> GetAllAsync(string filter = null, CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.JobSchedules).Select(x => new AutomationJobScheduleResource(Client, x)));

        /// <summary>Links an existing schedule to an existing runbook.</summary>
        public virtual Task<ArmOperation<AutomationJobScheduleResource>> CreateOrUpdateAsync(WaitUntil waitUntil, Guid jobScheduleId, AutomationJobScheduleCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            // This stub ignores waitUntil and cancellationToken, which the library honors, and
            // finishes the write before returning.
            var account = Account;
            account.Find(account.Schedules, "schedule", content.Schedule?.Name);
            account.Find(account.Runbooks, "runbook", content.Runbook?.Name);
            var name = jobScheduleId.ToString("D");
            var data = account.Put(account.JobSchedules, name,
                () => new AutomationJobScheduleData(account.Child("jobSchedules", name)) { JobScheduleId = jobScheduleId },
                d =>
                {
                    d.ScheduleName = content.Schedule.Name;
                    d.RunbookName = content.Runbook.Name;
                    d.RunOn = content.RunOn;
                    d.Parameters.Clear();
                    foreach (var parameter in content.Parameters)
                        d.Parameters[parameter.Key] = parameter.Value;
                });
            return Task.FromResult(Reply.Done(new AutomationJobScheduleResource(Client, data)));
        }
    }

    public class AutomationJobScheduleResource : ArmResource
    {
        private readonly AutomationJobScheduleData _data;

        protected AutomationJobScheduleResource() { }

        internal AutomationJobScheduleResource(ArmClient client, AutomationJobScheduleData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Null when made without data in this stub; the library's Data throws
        /// InvalidOperationException instead.
        /// </summary>
        public virtual AutomationJobScheduleData Data => _data;

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            var account = AutomationService.Account(Id.Parent);
            account.Remove(account.JobSchedules, "job schedule", Id.Name);
            return Task.FromResult(Reply.Done());
        }
    }
}
