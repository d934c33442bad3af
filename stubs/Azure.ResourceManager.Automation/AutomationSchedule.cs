// Stand-in for Azure.ResourceManager.Automation's AutomationScheduleCollection and
// AutomationScheduleResource: an account's schedules: created, listed, patched (description, enabled)
// and deleted, kept in memory by the in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationScheduleCollection : ArmCollection
    {
        protected AutomationScheduleCollection() { }

        internal AutomationScheduleCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationScheduleResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationScheduleResource(Client, Account.Find(Account.Schedules, "schedule", name)));

        public virtual AsyncPageable<AutomationScheduleResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.Schedules).Select(x => new AutomationScheduleResource(Client, x)));

        /// <summary>
        /// Returns a completed operation whatever waitUntil is, and ignores cancellationToken,
        /// unlike the library, which can return before completion and passes the token to its
        /// requests.
        /// </summary>
        public virtual Task<ArmOperation<AutomationScheduleResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string name, AutomationScheduleCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var now = AutomationService.Now;
            var data = account.Put(account.Schedules, name,
                () => new AutomationScheduleData(account.Child("schedules", name)) { CreatedOn = now },
                d =>
                {
                    var c = content;
                    d.Description = c.Description;
                    d.StartOn = c.StartOn;
                    d.ExpireOn = c.ExpireOn ?? DateTimeOffset.MaxValue;
                    d.Frequency = c.Frequency;
                    d.Interval = c.Interval;
                    d.AdvancedSchedule = c.AdvancedSchedule;
                    d.IsEnabled = true;
                    d.NextRunOn = c.StartOn;
                    d.LastModifiedOn = now;
                });
            return Task.FromResult(Reply.Done(new AutomationScheduleResource(Client, data)));
        }
    }

    public class AutomationScheduleResource : ArmResource
    {
        private readonly AutomationScheduleData _data;

        protected AutomationScheduleResource() { }

        internal AutomationScheduleResource(ArmClient client, AutomationScheduleData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Gives null for a resource made without data, unlike the library, whose Data getter
        /// throws InvalidOperationException when HasData is false.
        /// </summary>
        public virtual AutomationScheduleData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Account.Remove(Account.Schedules, "schedule", Id.Name);
            return Task.FromResult(Reply.Done());
        }

        public virtual Task<Response<AutomationScheduleResource>> UpdateAsync(AutomationSchedulePatch patch, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var data = account.Patch(account.Schedules, "schedule", Id.Name, d =>
            {
                d.Description = patch.Description ?? d.Description;
                d.IsEnabled = patch.IsEnabled ?? d.IsEnabled;
                d.LastModifiedOn = AutomationService.Now;
            });
            return Reply.OkAsync(new AutomationScheduleResource(Client, data));
        }
    }
}
