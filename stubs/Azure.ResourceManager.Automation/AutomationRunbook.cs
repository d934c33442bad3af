// Stand-in for Azure.ResourceManager.Automation's AutomationRunbookCollection and AutomationRunbookResource:
// runbooks of an account of the in-process service, created and patched, their draft content uploaded,
// read and published, their published content read, and their test job run.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationRunbookCollection : ArmCollection
    {
        protected AutomationRunbookCollection() { }

        internal AutomationRunbookCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationRunbookResource>> GetAsync(string runbookName, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationRunbookResource(Client, Account.Find(Account.Runbooks, "runbook", runbookName).Data));

        public virtual AsyncPageable<AutomationRunbookResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.Runbooks).Select(x => new AutomationRunbookResource(Client, x.Data)));

        /// <summary>
        /// Gives back an operation that has already completed, whatever waitUntil says, and never
        /// reads cancellationToken, unlike the library, where WaitUntil.Started can return before
        /// the service finishes and the token is passed to the request pipeline.
        /// </summary>
        public virtual Task<ArmOperation<AutomationRunbookResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string runbookName, AutomationRunbookCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var now = AutomationService.Now;
            var entry = account.Put(account.Runbooks, runbookName,
                () => new RunbookEntry
                {
                    Data = new AutomationRunbookData(account.Child("runbooks", runbookName), new AzureLocation(content.Location ?? AutomationService.Region))
                    {
                        State = RunbookState.New,
                        CreatedOn = now,
                        Draft = new AutomationRunbookDraft { CreatedOn = now, LastModifiedOn = now, IsInEditMode = false },
                    },
                },
                x =>
                {
                    x.Data.RunbookType = content.RunbookType;
                    x.Data.Description = content.Description;
                    x.Data.IsLogProgressEnabled = content.IsLogProgressEnabled;
                    x.Data.IsLogVerboseEnabled = content.IsLogVerboseEnabled;
                    x.Data.LogActivityTrace = content.LogActivityTrace;
                    x.Data.LastModifiedOn = now;
                    x.Data.LastModifiedBy = "Runbook Studio";
                    x.Data.Tags.Clear();
                    foreach (var tag in content.Tags)
                        x.Data.Tags[tag.Key] = tag.Value;
                });

            return Task.FromResult(Reply.Done(new AutomationRunbookResource(Client, entry.Data)));
        }
    }

    public class AutomationRunbookResource : ArmResource
    {
        private readonly AutomationRunbookData _data;

        protected AutomationRunbookResource() { }

        internal AutomationRunbookResource(ArmClient client, AutomationRunbookData data) : base(client, data.Id)
        {
            _data = data;
        }

        internal AutomationRunbookResource(ArmClient client, ResourceIdentifier id) : base(client, id) { }

        public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string automationAccountName, string runbookName)
            => AutomationAccountResource.CreateResourceIdentifier(subscriptionId, resourceGroupName, automationAccountName).AppendChildResource("runbooks", runbookName);

        /// <summary>
        /// When this is false, Data gives null in this stub, unlike the library, whose Data getter
        /// throws InvalidOperationException on a resource that holds no data.
        /// </summary>
        public virtual bool HasData => _data != null;

        /// <summary>The runbook's data, or null for a resource made from its identifier alone.</summary>
        public virtual AutomationRunbookData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        private RunbookEntry Entry => Account.Find(Account.Runbooks, "runbook", Id.Name);

        public virtual Task<Response<string>> GetContentAsync(CancellationToken cancellationToken = default)
            => Reply.OkAsync(Entry.PublishedContent ?? throw Reply.NotFound("published content of runbook", Id.Name));

        public virtual Task<Response<string>> GetContentRunbookDraftAsync(CancellationToken cancellationToken = default)
            => Reply.OkAsync(Entry.DraftContent);

        public virtual Task<Response<AutomationRunbookDraft>> GetRunbookDraftAsync(CancellationToken cancellationToken = default)
            => Reply.OkAsync(Entry.Data.Draft);

        /// <summary>Replaces the draft; a published runbook goes into edit.</summary>
        public virtual async Task<ArmOperation> ReplaceContentRunbookDraftAsync(WaitUntil waitUntil, Stream runbookContent, CancellationToken cancellationToken = default)
        {
            string text;
            using (var reader = new StreamReader(runbookContent, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync().ConfigureAwait(false);
            }

            var account = Account;
            lock (account.Sync)
            {
                var entry = Entry;
                var now = AutomationService.Now;
                entry.DraftContent = text;
                entry.Data.Draft.LastModifiedOn = now;
                entry.Data.Draft.IsInEditMode = true;
                entry.Data.Draft.Parameters.Clear();
                foreach (var parameter in ScriptRunner.ReadParameters(text))
                    entry.Data.Draft.Parameters[parameter.Name] = ToDefinition(parameter);
                if (entry.Data.State == RunbookState.Published)
                    entry.Data.State = RunbookState.Edit;
                entry.Data.LastModifiedOn = now;
            }

            return Reply.Done();
        }

        /// <summary>Makes the draft the published content.</summary>
        public virtual Task<ArmOperation> PublishAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            var account = Account;
            lock (account.Sync)
            {
                var entry = Entry;
                if (entry.Data.State == RunbookState.Published)
                    throw Reply.BadRequest($"Runbook '{Id.Name}' has no draft to publish.");

                var now = AutomationService.Now;
                entry.PublishedContent = entry.DraftContent;
                entry.Data.State = RunbookState.Published;
                entry.Data.Parameters.Clear();
                foreach (var parameter in entry.Data.Draft.Parameters)
                    entry.Data.Parameters[parameter.Key] = parameter.Value;
                entry.Data.Draft.IsInEditMode = false;
                entry.Data.LastModifiedOn = now;
            }

            return Task.FromResult(Reply.Done());
        }

        /// <summary>
        /// Removes the runbook at once and returns a completed operation, ignoring waitUntil and
        /// cancellationToken, which the library honors.
        /// </summary>
        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Account.Remove(Account.Runbooks, "runbook", Id.Name);
            return Task.FromResult(Reply.Done());
        }

        public virtual Task<Response<AutomationRunbookResource>> UpdateAsync(AutomationRunbookPatch patch, CancellationToken cancellationToken = default)
        {
            var account = Account;
            lock (account.Sync)
            {
                var data = Entry.Data;
                data.Description = patch.Description ?? data.Description;
                data.IsLogProgressEnabled = patch.IsLogProgressEnabled ?? data.IsLogProgressEnabled;
                data.IsLogVerboseEnabled = patch.IsLogVerboseEnabled ?? data.IsLogVerboseEnabled;
                data.LogActivityTrace = patch.LogActivityTrace ?? data.LogActivityTrace;
                foreach (var tag in patch.Tags)
                    data.Tags[tag.Key] = tag.Value;
                data.LastModifiedOn = AutomationService.Now;
                return Reply.OkAsync(new AutomationRunbookResource(Client, data));
            }
        }

        /// <summary>Starts a test job of the draft; one test job runs at a time.</summary>
        public virtual Task<Response<RunbookTestJob>> CreateTestJobAsync(RunbookTestJobCreateContent content, CancellationToken cancellationToken = default)
        {
            JobRun run;
            var account = Account;
            lock (account.Sync)
            {
                var entry = Entry;
                if (entry.TestJob != null && !entry.TestJob.IsFinished)
                    throw new RequestFailedException(409, $"A test job of runbook '{Id.Name}' is already running.", "Conflict", null);
                run = entry.TestJob = new JobRun(Guid.NewGuid(), Id.Name, entry.DraftContent, content.Parameters, content.RunOn, "Test Pane");
            }

            run.Start();
            return Reply.OkAsync(run.ToTestJob());
        }

        public virtual Task<Response<RunbookTestJob>> GetTestJobAsync(CancellationToken cancellationToken = default)
            => Reply.OkAsync(TestJob.ToTestJob());

        public virtual Task<Response<AutomationJobStream>> GetTestJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default)
            => Reply.OkAsync(TestJob.Stream(jobStreamId));

        public virtual AsyncPageable<AutomationJobStream> GetTestJobStreamsAsync(string filter = null, CancellationToken cancellationToken = default)
            => Reply.Pages(() => TestJob.Streams(filter));

        public virtual Task<Response> ResumeTestJobAsync(CancellationToken cancellationToken = default)
        {
            TestJob.Resume();
            return Task.FromResult(Reply.Ok());
        }

        public virtual Task<Response> StopTestJobAsync(CancellationToken cancellationToken = default)
        {
            TestJob.Stop();
            return Task.FromResult(Reply.Ok());
        }

        public virtual Task<Response> SuspendTestJobAsync(CancellationToken cancellationToken = default)
        {
            TestJob.Suspend();
            return Task.FromResult(Reply.Ok());
        }

        private JobRun TestJob => Entry.TestJob ?? throw Reply.NotFound("test job of runbook", Id.Name);

        private static RunbookParameterDefinition ToDefinition(ScriptParameter parameter)
            => new RunbookParameterDefinition { RunbookParameterType = parameter.Type, IsMandatory = parameter.IsMandatory, DefaultValue = parameter.DefaultValue };
    }
}
