/*
 * Tracks one automation runbook job: it keeps the latest job record and a cache of its output,
 * error and warning streams, fed by a cloud job client. The constructor starts a background poll
 * that reloads the job record until its status shows it has stopped, then loads the streams once
 * and ends the poll. Refresh does the same reload on demand but always loads streams. Only streams
 * with ids not yet cached are fetched, their text is filled in parallel, and the filtered stream
 * views update as the master cache changes. Dispose releases the caches and ends polling.
 */
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using NLog;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services.Core
{
    public sealed class RunbookJobService : ReactiveObject, IRunbookJobService
    {
        private readonly IAutomationJobResourceClient _automationJobClient;

        /// <summary>
        /// Cancelling this source ends the polling subscription started in the constructor; either
        /// Dispose or a poll that sees the job stopped cancels it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationToken;
        private readonly IDisposable _cleanUp;
        /// <summary>
        /// Master cache keyed by JobStreamId, so adding a stream whose id is already present
        /// replaces the entry instead of duplicating it.
        /// </summary>
        private readonly SourceCache<RunbookJobStream, string> _jobStreams;
        private RunbookJob _runbookJob;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public RunbookJobService(RunbookAsset runbookResource, RunbookJob runbookJob, IAutomationJobResourceClient runbookClient)
        {
            _automationJobClient = Ensure.Any.IsNotNull(runbookClient, nameof(runbookClient));

            RunbookJob = Ensure.Any.IsNotNull(runbookJob, nameof(runbookJob));
            RunbookType = Ensure.Any.IsNotNull(runbookResource, nameof(runbookResource)).RunbookType;
            JobId = RunbookJob.JobId;
            CreateTime = RunbookJob.CreationTime;
            RunbookName = RunbookJob.RunbookName;
            RunOn = RunbookJob.RunOn;

            _jobStreams = new SourceCache<RunbookJobStream, string>(x => x.JobStreamId);

            JobStreams = _jobStreams.AsObservableCache();
            // Each filtered view stays connected to the master cache, so streams added later also
            // appear in the view matching their StreamType.
            OutputStreams = _jobStreams.Connect(x => x.StreamType == JobStreamType.Output).AsObservableCache();
            ErrorStreams = _jobStreams.Connect(x => x.StreamType == JobStreamType.Error).AsObservableCache();
            WarningStreams = _jobStreams.Connect(x => x.StreamType == JobStreamType.Warning).AsObservableCache();

            _cancellationToken = MonitorJobStatus();
            // Disposing this releases the master cache and all four derived caches together.
            _cleanUp = new CompositeDisposable(_jobStreams, JobStreams, OutputStreams, ErrorStreams, WarningStreams);
        }

        public RunbookType RunbookType { get; }
        public IObservableCache<RunbookJobStream, string> WarningStreams { get; }

        public void Dispose()
        {
            _cleanUp?.Dispose();
            // Skips Cancel when a poll has already cancelled the source after the job stopped.
            if (_cancellationToken?.IsCancellationRequested == false)
            {
                _cancellationToken?.Cancel();
            }
        }

        public DateTimeOffset CreateTime { get; }
        public IObservableCache<RunbookJobStream, string> ErrorStreams { get; }
        public Guid JobId { get; }

        public IObservableCache<RunbookJobStream, string> JobStreams { get; }
        public IObservableCache<RunbookJobStream, string> OutputStreams { get; }

        /// <summary>
        /// Unlike the background poll, this reloads the streams whatever the job status is; a
        /// CloudOperationException from either step is logged and swallowed, and Unit is still
        /// returned.
        /// </summary>
        public async Task<Unit> Refresh()
        {
            try
            {
                Logger.Info($"Refreshing {RunbookName} job.");
                RunbookJob = await _automationJobClient.GetRunbookJob();
                await RefreshJobStreams();
            }
            catch (CloudOperationException exception)
            {
                var message = $"Failed to refresh rubook job. {exception.Message}";
                Logger.Warn(message);
            }

            return Unit.Default;
        }

        public async Task ResumeJob()
        {
            Logger.Info($"Resuming test job for runbook {RunbookName}.");
            await _automationJobClient.ResumeJob();
        }

        public RunbookJob RunbookJob
        {
            get => _runbookJob;
            private set => this.RaiseAndSetIfChanged(ref _runbookJob, value);
        }

        public string RunbookName { get; }
        public string RunOn { get; }

        public async Task StopJob()
        {
            Logger.Info($"Stopping test job for runbook {RunbookName}.");
            await _automationJobClient.StopJob();
        }

        public async Task SuspendJob()
        {
            Logger.Info($"Suspending test job for runbook {RunbookName}.");
            await _automationJobClient.SuspendJob();
        }

        /// <summary>
        /// Returns null instead of throwing when the cloud call fails, so one unreadable stream
        /// does not abort the batch in RefreshJobStreams.
        /// </summary>
        private async Task<string> GetJobStreamText(string jobStreamId)
        {
            try
            {
                var stream = await _automationJobClient.GetJobStream(jobStreamId);
                return stream.StreamText;
            }
            catch (CloudOperationException exception)
            {
                var message = $"Failed to get job stream with id {jobStreamId}. {exception.Message}";
                Logger.Warn(message);
                return null;
            }
        }

        private CancellationTokenSource MonitorJobStatus()
        {
            var cancellationSource = new CancellationTokenSource();
            // RefreshJobStatus is wrapped as an observable and passed to RepeatAfterDelay with a
            // five-second interval on the thread pool; subscribing with the token disposes the
            // subscription once the source is cancelled.
            Observable.FromAsync(RefreshJobStatus).RepeatAfterDelay(TimeSpan.FromSeconds(5), ThreadPoolScheduler.Instance).Subscribe(cancellationSource.Token);
            return cancellationSource;
        }

        private async Task<Unit> RefreshJobStatus()
        {

            try
            {
                Logger.Info($"Refreshing {RunbookName} job.");
                RunbookJob = await _automationJobClient.GetRunbookJob();

                // Stopping polling first and then loading the streams means a finished job gets
                // its streams loaded by the poll.
                if (RunbookJob.Status.IsStopped())
                {
                    _cancellationToken?.Cancel();
                    await RefreshJobStreams();
                }
            }
            catch (CloudOperationException exception)
            {
                var message = $"Failed to refresh rubook job. {exception.Message}";
                Logger.Warn(message);
            }

            return Unit.Default;
        }

        private async Task RefreshJobStreams()
        {
            Logger.Info($"Refreshing job streams for runbook {RunbookName}.");
            var jobStreams = await _automationJobClient.GetJobStreams();
            // Drops streams whose id is already cached, so their text is never fetched twice; only
            // new ids go on.
            var newStreams = jobStreams.Except(_jobStreams.Items, RunbookJobStream.JobStreamIdComparer).ToList();

            // At most ten text fetches run at once: with 25 new streams, the eleventh waits in
            // WaitAsync until one earlier task releases a slot.
            var throttler = new SemaphoreSlim(10);
            var allTasks = new List<Task>();

            foreach (var jobStream in newStreams)
            {
                await throttler.WaitAsync();
                var streamTask = Task.Run(async () =>
                {
                    try
                    {
                        jobStream.StreamText = await GetJobStreamText(jobStream.JobStreamId);
                    }
                    finally
                    {
                        // Released in finally so a faulting fetch still frees its slot and later
                        // streams are not blocked.
                        throttler.Release();
                    }
                });
                allTasks.Add(streamTask);
            }

            await Task.WhenAll(allTasks);
            // Added only after every fetch has finished, so views see streams with StreamText
            // already set, or null where the fetch failed.
            _jobStreams.AddOrUpdate(newStreams);
        }
    }
}
