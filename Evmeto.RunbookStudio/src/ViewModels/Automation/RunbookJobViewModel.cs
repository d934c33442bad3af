/*
 * Presents one runbook job for viewing and control. The constructor copies the job service's
 * current job into bindable properties and builds Resume, Suspend and Stop commands that are
 * enabled or disabled by JobStatus. Each new RunbookJob the service publishes is applied on the
 * main thread through OnJobUpdated. The output view model is created lazily, once, when the job
 * reaches a stopped status or the user refreshes. The streams view model, the update subscription
 * and the output view model are collected in _cleanUp and disposed together.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services;
using Microsoft.Win32;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class RunbookJobViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// Holds the job-update subscription, the streams view model and, once it exists, the
        /// output view model, so Dispose releases all of them in one call.
        /// </summary>
        private readonly CompositeDisposable _cleanUp;
        private readonly IRunbookJobService _jobService;
        private IDisposable _allStreams;
        private string _exceptionDetails;
        private JobStatus _jobStatus;
        private DateTimeOffset? _lastUpdateTime;
        private IDisposable _runbookOutput;
        private string _startedBy;
        /// <summary>
        /// Becomes true only after a successful StopJob call, which disables Stop while the service
        /// may still report a stoppable status; nothing here resets it.
        /// </summary>
        private bool _isStopRequested;

        public RunbookJobViewModel(
           IMessageService messageService,
            IDialogService dialogService,
            IRunbookJobService jobService,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            _jobService = Ensure.Any.IsNotNull(jobService, nameof(jobService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            JobId = _jobService.JobId.ToString("D");
            RunbookName = _jobService.RunbookName;
            // Uses "Azure" as the fallback value passed to IfNullOrEmpty for the service's RunOn.
            RunOn = _jobService.RunOn.IfNullOrEmpty("Azure");
            CreatedTime = jobService.CreateTime.ToLocalTime().DateTime;
            StartedBy = _jobService.RunbookJob.StartedBy;
            JobStatus = _jobService.RunbookJob.Status;
            Parameters = _jobService.RunbookJob.Parameters;

            // Resume is enabled only while the status is Suspended; OnResume then sets Resuming,
            // which disables the button at once without waiting for a refresh.
            var canResume = this.WhenAnyValue(x => x.JobStatus)
                .Select(x => x == JobStatus.Suspended);
            
            Resume = ReactiveCommand.CreateFromTask(OnResume, canResume);

            // The runbook type is read once and captured, so Suspend is enabled only for a
            // graphical runbook whose status is Running.
            var isGraphicalRunbook = _jobService.RunbookType.IsGraphical();
            var canSuspend = this.WhenAnyValue(x => x.JobStatus)
                .Select(x => isGraphicalRunbook && x == JobStatus.Running);
        
            Suspend = ReactiveCommand.CreateFromTask(OnSuspend, canSuspend);

            // For example, a Running job with no stop requested is enabled as far as CanStop
            // allows, but once OnStop succeeds, IsStopRequested is true and Stop stays disabled
            // whatever the status.
            var canStop = this.WhenAnyValue(x => x.IsStopRequested, x => x.JobStatus)
                .Select(x => !x.Item1 && x.Item2.CanStop());

            Stop = ReactiveCommand.CreateFromTask(OnStop, canStop);

            AllStreams = viewModelFactory.CreateRunbookJobStreamsViewModel(_jobService.JobStreams);
            
            Refresh = ReactiveCommand.CreateFromTask(OnRefresh);

            // WhenAnyValue emits the current job immediately and then each new RunbookJob the
            // service assigns, for example after Refresh, and each one is copied onto the
            // properties on the main thread.
            var statusChange = this.WhenAnyValue(x => x._jobService.RunbookJob)
                .ObserveOnMainThread()
                .Subscribe(OnJobUpdated);
            
            // Each transition into a stopped status requests the output view, and
            // ShowRunbookOutput ignores every request after the first.
            this.WhenAnyValue(x => x.JobStatus)
                .Where(status => status.IsStopped())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ShowRunbookOutput());

            _cleanUp = new CompositeDisposable(statusChange, AllStreams);
        }

        private bool IsStopRequested
        {
            get => _isStopRequested;
            set => this.RaiseAndSetIfChanged(ref _isStopRequested, value);
        }

        public IDisposable AllStreams
        {
            get => _allStreams;
            private set => this.RaiseAndSetIfChanged(ref _allStreams, value);
        }

        public DateTime CreatedTime { get; }
        public string ExceptionDetails
        {
            get => _exceptionDetails;
            set => this.RaiseAndSetIfChanged(ref _exceptionDetails, value);
        }

        public string JobId { get; }
        public JobStatus JobStatus
        {
            get => _jobStatus;
            set => this.RaiseAndSetIfChanged(ref _jobStatus, value);
        }

        public DateTimeOffset? LastUpdateTime
        {
            get => _lastUpdateTime;
            private set => this.RaiseAndSetIfChanged(ref _lastUpdateTime, value);
        }

        public IDictionary<string, string> Parameters { get; }
        public ReactiveCommand<Unit, Unit> Refresh { get; }
        public ReactiveCommand<Unit, Unit> Resume { get; }
        public string RunbookName { get; }

        public IDisposable RunbookOutput
        {
            get => _runbookOutput;
            private set => this.RaiseAndSetIfChanged(ref _runbookOutput, value);
        }

        public string RunOn { get; set; }
        public string StartedBy
        {
            get => _startedBy;
            private set => this.RaiseAndSetIfChanged(ref _startedBy, value);
        }

        public ReactiveCommand<Unit, Unit> Stop { get; }
        public ReactiveCommand<Unit, Unit> Suspend { get; }

        protected override void Dispose(bool disposing)
        {
            // Owned subscriptions and child view models are released before the base class
            // disposes its own resources.
            _cleanUp?.Dispose();

            base.Dispose(disposing);
        }

        private void OnJobUpdated(RunbookJob job)
        {
            StartedBy = job.StartedBy;
            JobStatus = job.Status;
            LastUpdateTime = job.LastStatusModifiedTime?.ToLocalTime();
            // A job without exception text is shown with "None" as the fallback.
            ExceptionDetails = job.Exception.IfNullOrEmpty("None");
        }

        private async Task OnRefresh()
        {
            try
            {
                // The busy cursor is restored only after the refresh completes or throws, because
                // disposal happens when the using block exits.
                using (ShowBusyCursor())
                {
                    // The output view is opened before refreshing, so a refresh shows output even
                    // for a job that is still running.
                    ShowRunbookOutput();
                    // ConfigureAwait(true) resumes on the captured UI context, so the busy cursor
                    // is disposed there.
                    await _jobService.Refresh().ConfigureAwait(true);
                }
            }
            catch (CloudOperationException e)
            {
                var message = $"Failed to refresh job information. {e.Message}";
                ShowError(message);
            }
        }

        private async Task OnResume()
        {
            try
            {
                await _jobService.ResumeJob();
                // The status is set only after ResumeJob returns, so a failed call leaves
                // Suspended in place and Resume stays enabled for a retry.
                JobStatus = JobStatus.Resuming;
            }
            catch (CloudOperationException e)
            {
                var message = $"Failed to resume job. {e.Message}";
                ShowError(message);
            }
        }

        private async Task OnStop()
        {
            try
            {
                await _jobService.StopJob();
                // Set only when StopJob succeeds, so a failed stop keeps the command available.
                IsStopRequested = true;
            }
            catch (CloudOperationException e)
            {
                var message = $"Failed to stop job. {e.Message}";
                ShowError(message);
            }
        }

        private async Task OnSuspend()
        {
            try
            {
                await _jobService.SuspendJob();
                // Setting Suspended locally disables Suspend and enables Resume right away.
                JobStatus = JobStatus.Suspended;
            }
            catch (CloudOperationException e)
            {
                var message = $"Failed to suspend job. {e.Message}";
                ShowError(message);
            }
        }

        private void ShowRunbookOutput()
        {
            // The first call creates the output view model and registers it with _cleanUp, and
            // later calls do nothing.
            if (RunbookOutput == null)
            {
                RunbookOutput = new RunbookJobOutputViewModel(_jobService.OutputStreams).DisposeWith(_cleanUp);
            }
        }
    }
}
