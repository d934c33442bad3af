/*
 * Runs and watches a test job for one runbook. It starts, stops, suspends or resumes the job
 * through the test job resource client, then polls the job's status on a background timer. What it
 * finds is published as reactive properties and as a keyed cache of job streams. StartTestJob and
 * ViewLastTest both reset the cache and the refresh counter before calling StartPolling, which
 * cancels any earlier loop. Each poll updates TestJob and Status. A failed job ends polling with
 * one error stream, while a completed or stopped job ends polling and loads the job's real
 * streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using NLog;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Services.Core
{
    public sealed class RunbookTestJobService : ReactiveObject, IRunbookTestJobService, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan RefreshDelay = TimeSpan.FromSeconds(3);

        private readonly IAzureService _azureService;
        private readonly IDisposable _cleanUp;
        private readonly IAutomationTestJobResourceClient _resourceClient;
        /// <summary>
        /// Built on the first read of RunOnSources, so the hybrid worker group query runs at most
        /// once per instance.
        /// </summary>
        private readonly Lazy<IList<string>> _runOnSources;
        /// <summary>
        /// Keyed by JobStreamId, so AddOrUpdate with an id already present replaces that entry
        /// instead of adding a second one.
        /// </summary>
        private readonly SourceCache<RunbookJobStream, string> _streams;

        /// <summary>
        /// Belongs to the current polling loop; StartPolling replaces it, and cancelling it
        /// disposes that loop's subscription.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        private bool _isRefreshEnabled;
        private const int MaxRefreshCount = 80;
        private RunbookTestJob _testJob;
        /// <summary>
        /// Counts consecutive polls that saw the same status; it goes back to zero when the status
        /// changes or a new run or view starts.
        /// </summary>
        private int _refreshCount;
        private JobStatus? _status;


        public RunbookTestJobService(RunbookAsset runbookAsset, IAzureService azureService, IAutomationTestJobResourceClient runbookResourceClient)
        {
            _resourceClient = Ensure.Any.IsNotNull(runbookResourceClient, nameof(runbookResourceClient));
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));

            Runbook = EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));
            _streams = new SourceCache<RunbookJobStream, string>(x => x.JobStreamId);
            // Read-only view of the cache, so consumers observe changes while only this class
            // edits it.
            Streams = _streams.AsObservableCache();
            _runOnSources = new Lazy<IList<string>>(ListRunOnSources);
            _cleanUp = new CompositeDisposable(_streams);
        }

        public RunbookTestJob TestJob
        {
            get
            {
                return _testJob;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _testJob, value);
            }
        }

        public void Dispose()
        {
            // Disposes the stream cache and cancels any running poll loop; the check skips Cancel
            // when cancellation was already requested.
            _cleanUp?.Dispose();
            if (_cancellationToken?.IsCancellationRequested == false)
            {
                _cancellationToken?.Cancel();
            }
        }

        public async Task<RunbookTestJob> GetLastTestJob()
        {
            return await GetTestJob();
        }

        public bool IsRefreshEnabled
        {
            get
            {
                return _isRefreshEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isRefreshEnabled, value);
            }
        }

        public async Task RefreshJobStreams()
        {
            Logger.Info($@"Refreshing test job streams for runbook {RunbookName}.");
            // Because the cache is cleared first, the lookup below only skips ids repeated within
            // this listing, so each distinct stream is fetched once even if it is listed twice.
            _streams.Clear();
            var jobStreamsIds = await ListTestJobStreamsIds();
            foreach (var jobStreamId in jobStreamsIds)
            {
                if (!_streams.Lookup(jobStreamId).HasValue)
                {
                    // Each stream is fetched by its own awaited call, one after another, so n ids
                    // cost n sequential requests.
                    var stream = await GetTestJobStream(jobStreamId);

                    _streams.AddOrUpdate(stream);
                }
            }
        }

        public async Task ResumeTestJob()
        {
            Logger.Info($@"Resuming test job for runbook {Runbook}.");
            await _resourceClient.ResumeTestJob();
        }

        public RunbookAsset Runbook { get;  }

        public string RunbookName
        {
            get
            {
                return Runbook.Name;
            }
        }

        public RunbookType RunbookType
        {
            get
            {
                return Runbook.RunbookType;
            }
        }

        public IList<string> RunOnSources
        {
            get
            {
                return _runOnSources.Value;
            }
        }

        public async Task StartTestJob(string runOn, IReadOnlyDictionary<string, string> parameterValues = null)
        {
            Logger.Info($@"Starting test job for runbook {Runbook}.");
            _streams.Clear();
            _refreshCount = 0;

            // The 'Azure' entry that ListRunOnSources puts first is sent as null; any other value
            // is passed on as a hybrid worker group name. runOn must not be null, since Equals is
            // called on it.
            if (runOn.Equals("Azure", StringComparison.Ordinal))
            {
                runOn = null;
            }

            // Set before the start request so observers see Activating while the request is in
            // flight; the first poll then overwrites it with the service's status.
            Status = JobStatus.Activating;
            TestJob = await _resourceClient.StartTestJob(runOn, parameterValues);
            StartPolling();
        }

        public JobStatus? Status
        {
            get
            {
                return _status;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _status, value);
            }
        }

        public async Task StopTestJob()
        {
            Logger.Info($@"Stopping test job for runbook {Runbook}.");
            await _resourceClient.StopTestJob();

            // Set after the stop request returns; polling keeps running until a poll reports
            // Stopped, which ends the loop and loads the streams.
            Status = JobStatus.Stopping;
        }

        public IObservableCache<RunbookJobStream, string> Streams { get; }

        public async Task SuspendTestJob()
        {
            Logger.Info($@"Suspending test job for runbook {Runbook}.");
            await _resourceClient.SuspendTestJob();
            Status = JobStatus.Suspended;
        }

        public async Task<RunbookTestJob> ViewLastTest()
        {
            Logger.Info($@"Retrieving last test job for runbook {Runbook}.");
            TestJob = await GetTestJob();

            // With no previous job, a warning stream is added and no polling starts; the cache is
            // not cleared first.
            if (TestJob == null)
            {
                OnNoPreviousTestJob();
                return null;
            }

            _streams.Clear();
            _refreshCount = 0;
            StartPolling();

            return TestJob;
        }

        private void StartPolling()
        {
            // The previous token source is cancelled before a new one replaces the field, so any
            // earlier polling loop ends here.
            _cancellationToken?.Cancel();
            _cancellationToken = new CancellationTokenSource();

            // FromAsync runs RefreshJobStatus on subscription, Delay holds its result for
            // RefreshDelay (3 seconds) on the thread pool, and Repeat resubscribes once that
            // completes, so polls run one at a time with a 3-second gap after each. Subscribing
            // with the token ties the loop's lifetime to that token.
            Observable.Repeat(Observable.Delay(Observable.FromAsync(RefreshJobStatus), RefreshDelay, ThreadPoolScheduler.Instance))
                .Subscribe(_cancellationToken.Token);
        }

        private async Task<RunbookTestJob> GetTestJob()
        {
            Logger.Info($@"Retrieving test job for runbook {RunbookName}.");
            return await _resourceClient.GetTestJob();
        }

        private async Task<RunbookJobStream> GetTestJobStream(string jobStreamId)
        {
            Logger.Info($@"Retrieving test job stream {jobStreamId} for runbook {RunbookName}.");
            return await _resourceClient.GetTestJobStream(jobStreamId);
        }

        private void InitializeTestJobStream()
        {
            var initStream = new RunbookJobStream(Guid.NewGuid().ToString("P"))
            {
                StreamType = JobStreamType.Information,
                StreamText = @"Click 'Start' to begin the test run." + Environment.NewLine + "Streams will display when the test completes",
                CreateTime = DateTimeOffset.UtcNow
            };
            _streams.AddOrUpdate(initStream);
        }

        private IList<string> ListRunOnSources()
        {
            // Always returns 'Azure' first, followed by the names of the hybrid worker groups
            // under the runbook's parent, sorted by name.
            var sources = new List<string> {"Azure"};
            var hybridWorkerGroups = _azureService.ListAssets<HybridWorkerGroup>(Runbook.ParentId);
            sources.AddRange(hybridWorkerGroups.OrderBy(x => x.Name).Select(x => x.Name));
            return sources;
        }

        private async Task<IList<string>> ListTestJobStreamsIds()
        {
            Logger.Info($@"Retrieving test job streams for runbook {RunbookName}.");
            var streams = await _resourceClient.ListTestJobStreams();
            return streams.Select(x => x.JobStreamId).ToList();
        }

        private void OnNoPreviousTestJob()
        {
            // A fresh GUID in 'P' format gives each synthetic message its own key in the cache.
            var noJobStream = new RunbookJobStream(Guid.NewGuid().ToString("P"))
            {
                StreamText = @"There is no previous test. Click 'Start' to begin the test run.",
                StreamType = JobStreamType.Warning,
                CreateTime = DateTimeOffset.Now
            };
            _streams.AddOrUpdate(noJobStream);
        }

        private async Task OnTestJobCompleted()
        {
            // Polling is cancelled before the streams load, so no later poll overwrites them with
            // a progress message.
            _cancellationToken?.Cancel();
            await RefreshJobStreams();
        }

        private void OnTestJobFailed()
        {
            _cancellationToken?.Cancel();
            var errorStream = new RunbookJobStream(Guid.NewGuid().ToString("P"))
            {
                Summary = @"Test job failed",
                StreamType = JobStreamType.Error,
                StreamText = TestJob.Exception,
                CreateTime = DateTimeOffset.UtcNow
            };

            // Edit applies the clear and the add as one batch, so observers get a single change
            // set instead of first seeing an empty cache; the error stream's text is
            // TestJob.Exception.
            _streams.Edit(updater =>
            {
                updater.Clear();
                updater.AddOrUpdate(errorStream);
            });
        }

        private void OnUpdateInProgressStream()
        {
            var statusString = Status.GetDescription();
            // The text grows by one dot per unchanged poll: with a status description D and a
            // _refreshCount of 2, the first line is D followed by three dots, two from here and
            // one fixed.
            var dots = new string('.', _refreshCount);
            var stream = new RunbookJobStream(Guid.NewGuid().ToString("P"))
            {
                StreamType = JobStreamType.Information,
                StreamText = $@"{statusString}{dots}." + Environment.NewLine + "Streams will display when the test completes.",
                CreateTime = DateTimeOffset.UtcNow
            };

            _streams.Edit(updater =>
            {
                updater.Clear();
                updater.AddOrUpdate(stream);
            });
        }

        private async Task<Unit> RefreshJobStatus()
        {
            try
            {
                Logger.Info($@"Refreshing {RunbookName} test job status.");
                TestJob = await GetTestJob();

                // Compares with the previous Status before it is overwritten below; a null TestJob
                // yields a null status, which counts as unchanged when Status is also null.
                if (TestJob?.Status == Status)
                {
                    // The counter climbs to MaxRefreshCount and then wraps: at 80, the next
                    // unchanged poll sets it to 0, so it cycles through 0 to 80.
                    _refreshCount = _refreshCount < MaxRefreshCount ? _refreshCount + 1 : 0;
                }
                else
                {
                    _refreshCount = 0;
                }

                Status = TestJob?.Status;
                // Only Failed, Completed and Stopped end polling; any other status, including
                // null, leaves the loop running.
                switch (Status)
                {
                    case JobStatus.Failed:
                        OnTestJobFailed();
                        break;
                    case JobStatus.Completed:
                    case JobStatus.Stopped:
                        await OnTestJobCompleted();
                        break;
                }
            }
            catch (CloudOperationException ex)
            {
                // Only CloudOperationException is caught and logged as a warning; the method still
                // returns Unit.Default, so the loop goes on to the next poll.
                var error = $"Failed to refresh test job status. {ex.Message}";
                Logger.Warn(error);
            }

            return Unit.Default;
        }
    }
}
