// Stand-in for Azure.ResourceManager.Automation's AutomationJobCollection and AutomationJobResource:
// jobs of published runbooks in the in-process service, started, read, their streams listed, and
// suspended, resumed or stopped.
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationJobCollection : ArmCollection
    {
        protected AutomationJobCollection() { }

        internal AutomationJobCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        /// <summary>Starts a job of the runbook's published content under the given job name.</summary>
        public virtual Task<ArmOperation<AutomationJobResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string jobName, AutomationJobCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            // This stub ignores waitUntil and cancellationToken, which the library honors, as do
            // the job methods below for cancellationToken.
            var account = AutomationService.Account(Id);
            var runbook = account.Find(account.Runbooks, "runbook", content.RunbookName);
            if (runbook.PublishedContent == null)
                throw Reply.BadRequest($"Runbook '{content.RunbookName}' is not published.");

            var jobId = Guid.TryParse(jobName, out var id) ? id : Guid.NewGuid();
            var run = new JobRun(jobId, content.RunbookName, runbook.PublishedContent, content.Parameters, content.RunOn, "Runbook Studio");
            lock (account.Sync)
            {
                if (account.Jobs.ContainsKey(jobId.ToString("D")))
                    throw new RequestFailedException(409, $"Job '{jobName}' already exists.", "Conflict", null);
                account.Jobs[jobId.ToString("D")] = run;
            }

            run.Start();
            return Task.FromResult(Reply.Done(new AutomationJobResource(Client, run.ToJobData(account))));
        }
    }

    public class AutomationJobResource : ArmResource
    {
        private readonly AutomationJobData _data;

        protected AutomationJobResource() { }

        internal AutomationJobResource(ArmClient client, AutomationJobData data) : base(client, data.Id)
        {
            _data = data;
        }

        internal AutomationJobResource(ArmClient client, ResourceIdentifier id) : base(client, id) { }

        public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string automationAccountName, string jobName)
            => AutomationAccountResource.CreateResourceIdentifier(subscriptionId, resourceGroupName, automationAccountName).AppendChildResource("jobs", jobName);

        /// <summary>
        /// When HasData is false, Data is null here, where the library's Data would throw
        /// InvalidOperationException.
        /// </summary>
        public virtual bool HasData => _data != null;

        /// <summary>The job's data as last read, or null for a resource made from its identifier alone.</summary>
        public virtual AutomationJobData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        private JobRun Run => Account.Find(Account.Jobs, "job", Id.Name);

        public virtual Task<Response<AutomationJobResource>> GetAsync(CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationJobResource(Client, Run.ToJobData(Account)));

        public virtual Task<Response<AutomationJobStream>> GetJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default)
            => Reply.OkAsync(Run.Stream(jobStreamId));

        public virtual AsyncPageable<AutomationJobStream> GetJobStreamsAsync(string filter = null, CancellationToken cancellationToken = default)
            => Reply.Pages(() => Run.Streams(filter));

        public virtual Task<Response> ResumeAsync(CancellationToken cancellationToken = default)
        {
            Run.Resume();
            return Task.FromResult(Reply.Ok());
        }

        public virtual Task<Response> StopAsync(CancellationToken cancellationToken = default)
        {
            Run.Stop();
            return Task.FromResult(Reply.Ok());
        }

        public virtual Task<Response> SuspendAsync(CancellationToken cancellationToken = default)
        {
            Run.Suspend();
            return Task.FromResult(Reply.Ok());
        }
    }
}
