// Part of the stand-in for Azure.ResourceManager.Automation: one job or test job of the in-process
// service. It goes through New, Activating and Running to Completed, Failed or Stopped (Suspending,
// Suspended and Resuming on request), writing the streams that ScriptRunner computes from the runbook
// content and the parameters it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    internal sealed class JobRun
    {
        /// <summary>Pause between steps, so that callers polling the job see it move.</summary>
        private static readonly TimeSpan Step = TimeSpan.FromMilliseconds(40);

        private readonly object _sync = new object();
        private readonly List<AutomationJobStream> _streams = new List<AutomationJobStream>();
        private readonly ManualResetEventSlim _resumed = new ManualResetEventSlim(true);
        private readonly string _content;
        private bool _stopRequested;
        private bool _suspendRequested;
        private long _lastTicks;

        public JobRun(Guid jobId, string runbookName, string content, IDictionary<string, string> parameters, string runOn, string startedBy)
        {
            JobId = jobId;
            RunbookName = runbookName;
            _content = content ?? string.Empty;
            Parameters = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            // RunOn is only recorded and echoed back in the job data; the script always runs in
            // this process, whereas the real service sends a job with a RunOn group to that Hybrid
            // Runbook Worker group.
            RunOn = runOn;
            StartedBy = startedBy;
            CreatedOn = LastModifiedOn = LastStatusModifiedOn = AutomationService.Now;
            Status = AutomationJobStatus.New;
        }

        public Guid JobId { get; }
        public string RunbookName { get; }
        public IDictionary<string, string> Parameters { get; }
        public string RunOn { get; }
        public string StartedBy { get; }
        public DateTimeOffset CreatedOn { get; }
        public DateTimeOffset LastModifiedOn { get; private set; }
        public DateTimeOffset LastStatusModifiedOn { get; private set; }
        public DateTimeOffset? StartOn { get; private set; }
        public DateTimeOffset? EndOn { get; private set; }
        public AutomationJobStatus Status { get; private set; }
        public string StatusDetails { get; private set; }
        public string Exception { get; private set; }

        public bool IsFinished => Status == AutomationJobStatus.Completed || Status == AutomationJobStatus.Failed || Status == AutomationJobStatus.Stopped;

        public void Start() => Task.Run(Run);

        public List<AutomationJobStream> Streams(string filter)
        {
            var (type, since) = ReadFilter(filter);
            lock (_sync)
            {
                return _streams.Where(x => (type == null || type == AutomationJobStreamType.Any || x.StreamType == type)
                                           && (since == null || x.Time >= since)).ToList();
            }
        }

        public AutomationJobStream Stream(string jobStreamId)
        {
            lock (_sync)
            {
                return _streams.FirstOrDefault(x => x.JobStreamId == jobStreamId) ?? throw Reply.NotFound("job stream", jobStreamId);
            }
        }

        public void Stop() => Request(() => { _stopRequested = true; SetStatus(AutomationJobStatus.Stopping); _resumed.Set(); }, "stopped");

        public void Suspend() => Request(() => { _suspendRequested = true; SetStatus(AutomationJobStatus.Suspending); }, "suspended");

        public void Resume()
        {
            lock (_sync)
            {
                if (Status != AutomationJobStatus.Suspended)
                    throw Reply.BadRequest($"The job is {Status} and cannot be resumed.");
                SetStatus(AutomationJobStatus.Resuming);
                _resumed.Set();
            }
        }

        public AutomationJobData ToJobData(AccountState account)
        {
            lock (_sync)
            {
                return new AutomationJobData(account.Child("jobs", JobId.ToString("D")))
                {
                    JobId = JobId, RunbookName = RunbookName, StartedBy = StartedBy, RunOn = RunOn,
                    CreatedOn = CreatedOn, Status = Status, StatusDetails = StatusDetails, StartOn = StartOn, EndOn = EndOn,
                    Exception = Exception, LastModifiedOn = LastModifiedOn, LastStatusModifiedOn = LastStatusModifiedOn,
                    Parameters = new Dictionary<string, string>(Parameters),
                };
            }
        }

        public RunbookTestJob ToTestJob()
        {
            lock (_sync)
            {
                return new RunbookTestJob
                {
                    CreatedOn = CreatedOn, Status = Status.ToString(), StatusDetails = StatusDetails, StartOn = StartOn,
                    Exception = Exception, LastModifiedOn = LastModifiedOn, LastStatusModifiedOn = LastStatusModifiedOn,
                    Parameters = new Dictionary<string, string>(Parameters),
                };
            }
        }

        private void Run()
        {
            try
            {
                Thread.Sleep(Step);
                SetStatus(AutomationJobStatus.Activating);
                Thread.Sleep(Step);
                lock (_sync)
                {
                    if (_stopRequested) { Finish(AutomationJobStatus.Stopped, null); return; }
                    StartOn = AutomationService.Now;
                    SetStatus(AutomationJobStatus.Running);
                }

                var completed = new ScriptRunner(_content, Parameters, Write, Checkpoint).Run();
                Finish(completed && !_stopRequested ? AutomationJobStatus.Completed : AutomationJobStatus.Stopped, null);
            }
            catch (ScriptFailure failure)
            {
                Write(AutomationJobStreamType.Error, failure.Message);
                Finish(AutomationJobStatus.Failed, failure.Message);
            }
            catch (Exception ex)
            {
                Finish(AutomationJobStatus.Failed, ex.Message);
            }
        }

        /// <summary>Called by the script between statements: waits while suspended, false once stopped.</summary>
        private bool Checkpoint()
        {
            Thread.Sleep(Step);
            lock (_sync)
            {
                if (_suspendRequested && !_stopRequested)
                {
                    _suspendRequested = false;
                    _resumed.Reset();
                    SetStatus(AutomationJobStatus.Suspended);
                }
            }

            _resumed.Wait();
            lock (_sync)
            {
                if (Status == AutomationJobStatus.Resuming)
                    SetStatus(AutomationJobStatus.Running);
                return !_stopRequested;
            }
        }

        private void Write(AutomationJobStreamType type, string text)
        {
            lock (_sync)
            {
                // Stream ids are the job id and a timestamp, as the service's are; the timestamp is kept
                // strictly increasing so that every id is unique.
                var ticks = Math.Max(AutomationService.Now.UtcTicks, _lastTicks + 1);
                _lastTicks = ticks;
                var time = new DateTimeOffset(ticks, TimeSpan.Zero);
                var firstLine = (text ?? string.Empty).Split('\n')[0];
                _streams.Add(new AutomationJobStream
                {
                    JobStreamId = $"{JobId:D}:{ticks:D20}",
                    Time = time,
                    StreamType = type,
                    StreamText = text,
                    Summary = firstLine.Length > 150 ? firstLine.Substring(0, 150) : firstLine,
                });
                LastModifiedOn = time;
            }
        }

        private void Finish(AutomationJobStatus status, string exception)
        {
            lock (_sync)
            {
                Exception = exception;
                EndOn = AutomationService.Now;
                SetStatus(status);
            }
        }

        private void Request(Action action, string verb)
        {
            lock (_sync)
            {
                if (IsFinished)
                    throw Reply.BadRequest($"The job is {Status} and cannot be {verb}.");
                action();
            }
        }

        private void SetStatus(AutomationJobStatus status)
        {
            lock (_sync)
            {
                Status = status;
                LastStatusModifiedOn = LastModifiedOn = AutomationService.Now;
            }
        }

        /// <summary>
        /// Reads the two clauses of the service's stream filter that matter here, e.g.
        /// "properties/streamType eq 'Output' and properties/time ge 2024-01-01T00:00:00Z".
        /// </summary>
        private static (AutomationJobStreamType?, DateTimeOffset?) ReadFilter(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return (null, null);

            AutomationJobStreamType? type = null;
            DateTimeOffset? since = null;
            foreach (var clause in System.Text.RegularExpressions.Regex.Split(filter, @"\s+and\s+", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var parts = clause.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                    continue;
                var value = parts[2].Trim('\'', '"');
                if (parts[0].EndsWith("streamType", StringComparison.OrdinalIgnoreCase))
                    type = new AutomationJobStreamType(value);
                else if (parts[0].EndsWith("time", StringComparison.OrdinalIgnoreCase) && DateTimeOffset.TryParse(value, out var time))
                    since = time;
            }

            return (type, since);
        }
    }
}
