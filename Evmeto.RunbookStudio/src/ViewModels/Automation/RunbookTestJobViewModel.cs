/*
 * Runs test jobs for a cloud runbook from a dialog, forwarding each action to an injected test-job
 * service. The constructor mirrors the service's Status and IsRefreshEnabled onto the UI thread,
 * and the mirrored values decide which of the six commands are enabled. Each command handler
 * awaits one service call and reports a CloudOperationException as a message instead of letting it
 * escape. A job-output view model is created lazily once a job reaches a stopped status or streams
 * are refreshed, and it is dropped when a new job starts. Bindings, the output view model and the
 * service itself are gathered in one CompositeDisposable, which is disposed with the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class RunbookTestJobViewModel : DialogWindowBase
{
    /// <summary>
    /// Collects the service, the bindings and the lazily created output view model, so that a
    /// single Dispose ends all of them together.
    /// </summary>
    private readonly CompositeDisposable                     _cleanUp;
    private readonly IDialogService                     _dialogService;
    private readonly IMessageService                    _messageService;
    private readonly IRunbookTestJobService             _testJobService;
    private          bool                               _isRefreshEnabled;
    private          IDisposable?                       _runbookJobOutput;
    private          IDisposable?                       _allStreams;
    private          JobStatus?                         _status;
    private          string?                            _runOn;
    /// <summary>
    /// Starts empty, so StartJob can pass a dictionary even when the runbook declares no parameters
    /// and no dialog is shown.
    /// </summary>
    private          IReadOnlyDictionary<string, string> _parameters = new Dictionary<string, string>();

    public RunbookTestJobViewModel(IRunbookTestJobService testJobService, IDialogService dialogService, IMessageService messageService, IViewModelFactory viewModelFactory): base(messageService)
    {
        _testJobService    = Ensure.Any.IsNotNull(testJobService, nameof(testJobService));
        _dialogService     = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _messageService    = Ensure.Any.IsNotNull(messageService, nameof(messageService));

        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // Placing the service in the composite ties its lifetime to this view model: disposing the
        // dialog also disposes the service.
        _cleanUp = new CompositeDisposable(_testJobService);

        // Takes a snapshot of the service's sources into a new list. Later changes to RunOnSources
        // do not reach Hosts.
        Hosts = new List<string>(_testJobService.RunOnSources);
        RunOn = "Azure";

        // Status is only ever set through this binding. ObserveOn makes its change notifications,
        // and the command CanExecute updates that depend on them, run on the UI thread.
        _testJobService.WhenAnyValue(x => x.Status)
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .BindTo(this, x => x.Status)
                       .DisposeWith(_cleanUp);

        _testJobService.WhenAnyValue(x => x.IsRefreshEnabled)
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .BindTo(this, x => x.IsRefreshEnabled)
                       .DisposeWith(_cleanUp);

        // Each time the service's status passes IsStopped, the output view model is created if it
        // is missing. Later stopped values change nothing, because ShowRunbookOutput checks for
        // null.
        this.WhenAnyValue(x => x._testJobService.Status)
            .Where(status => status.HasValue && status.Value.IsStopped())
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ShowRunbookOutput());

        AllStreams = viewModelFactory.CreateRunbookJobStreamsViewModel(_testJobService.Streams);

        // A null status means no job has been seen yet, so viewing and starting are allowed both
        // then and after a job has stopped.
        var canViewTest    = this.WhenAnyValue(x => x.Status).Select(x => x == null || x.HasValue && x.Value.IsStopped());
        var canStart       = this.WhenAnyValue(x => x.Status).Select(x => x == null || x.HasValue && x.Value.IsStopped());
        var canStop        = this.WhenAnyValue(x => x.Status).Select(x => x.HasValue && x.Value.CanStop());
        // Suspend is offered only for graphical runbooks. The runbook type is read from the
        // captured service on every status change.
        var canSuspend     = this.WhenAnyValue(x => x.Status).Select(x => testJobService.RunbookType.IsGraphical() && x.HasValue && x.Value.CanSuspend());
        var canResume      = this.WhenAnyValue(x => x.Status).Select(x => x.HasValue && x.Value.CanResume());
        // Refresh follows the service's own flag rather than the job status.
        var canRefresh = this.WhenAnyValue(x => x.IsRefreshEnabled);

        // Commands from CreateFromTask are also disabled while their own task is running, not only
        // when their condition is false.
        ViewLastTest     = ReactiveCommand.CreateFromTask(OnViewLastTest, canViewTest);
        StartJob         = ReactiveCommand.CreateFromTask(OnStartTestJob, canStart);
        StopJob          = ReactiveCommand.CreateFromTask(OnStopTestJob, canStop);
        SuspendJob       = ReactiveCommand.CreateFromTask(OnSuspendTestJob, canSuspend);
        ResumeJob        = ReactiveCommand.CreateFromTask(OnResumeTestJob, canResume);
        RefreshStreams   = ReactiveCommand.CreateFromTask(OnRefreshJobStreams, canRefresh);
    }

    /// <summary>
    /// Builds the output view model from the service streams at most once and registers it for
    /// disposal. Repeated calls reuse it until RunbookOutput is set back to null.
    /// </summary>
    private void ShowRunbookOutput()
    {
        if (RunbookOutput == null)
        {
            RunbookOutput = new RunbookJobOutputViewModel(_testJobService.Streams).DisposeWith(_cleanUp);
        }
    }

    public List<string>         Hosts { get; }

    public bool IsRefreshEnabled
    {
        get => _isRefreshEnabled;
        set => this.RaiseAndSetIfChanged(ref _isRefreshEnabled, value);
    }

    public ReactiveCommand<Unit, Unit> RefreshStreams { get; }

    public ReactiveCommand<Unit, Unit> ResumeJob { get; }

    public string RunbookName => _testJobService.RunbookName;

    public IDisposable? AllStreams
    {
        get => _allStreams;
        private set => this.RaiseAndSetIfChanged(ref _allStreams, value);
    }

    public IDisposable? RunbookOutput
    {
        get => _runbookJobOutput;
        set => this.RaiseAndSetIfChanged(ref _runbookJobOutput, value);
    }

    public string? RunOn
    {
        get => _runOn;
        set => this.RaiseAndSetIfChanged(ref _runOn, value);
    }

    public ReactiveCommand<Unit, Unit> StartJob { get; }

    public JobStatus? Status
    {
        get => _status;
        private set => this.RaiseAndSetIfChanged(ref _status, value);
    }

    public ReactiveCommand<Unit, Unit> StopJob { get; }

    public ReactiveCommand<Unit, Unit> SuspendJob { get; }

    public ReactiveCommand<Unit, Unit> ViewLastTest { get; }

    /// <summary>
    /// Disposes the bindings and the service before the base cleanup runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _cleanUp?.Dispose();
        base.Dispose(disposing);
    }

    private async Task OnRefreshJobStreams()
    {
        try
        {
            // The busy cursor is released when the block exits, including when the refresh throws.
            using (ShowBusyCursor())
            {
                // Makes sure the output view exists before the refreshed streams arrive.
                ShowRunbookOutput();
                await _testJobService.RefreshJobStreams();
            }
        }
        catch (CloudOperationException ex)
        {
            ShowError($"There was a problem refreshing the test job stream. {ex.Message}");
        }
    }

    private async Task OnResumeTestJob()
    {
        try
        {
            await _testJobService.ResumeTestJob();
        }
        catch (CloudOperationException ex)
        {
            _dialogService.ShowError($"There was a problem resuming the runbook test job. {ex.Message}", null);
        }
    }

    private async Task OnStartTestJob()
    {
        try
        {
            // Reads the latest test job first, both to refuse a start while that job is still
            // running and to prefill the parameter dialog with its values.
            var runbookTestJob = await _testJobService.GetLastTestJob();

            if (runbookTestJob != null && !runbookTestJob.Status.IsStopped())
            {
                _dialogService.ShowInfo("The runbook already has a test job running. Please try again later.", "Info");
                return;
            }

            // The dialog is shown only when the draft declares parameters. Otherwise the current
            // Parameters value is sent unchanged.
            if (_testJobService.Runbook.Draft.Parameters.Any())
            {
                var testJobValues = ShowTestJobParametersDialog(runbookTestJob?.Parameters?.ToDictionary(x => x.Key, x => x.Value));
                // A null result means the dialog was cancelled, so no job is started.
                if (testJobValues is null)
                {
                    return;
                }
                Parameters = new ReadOnlyDictionary<string, string>(testJobValues);
            }

            // Clears the previous output, so a fresh view model is built over the new job's
            // streams once that job stops.
            RunbookOutput = null;

            // RunOn is set to "Azure" in the constructor, and the null-forgiving operator relies
            // on it still holding a value here.
            await _testJobService.StartTestJob(RunOn!, Parameters);
        }
        catch (CloudOperationException ex)
        {
            _dialogService.ShowError($"There was a problem starting the runbook. {ex.Message}", null);
        }
    }

    public IReadOnlyDictionary<string, string> Parameters
    {
        get => _parameters;
        private set => this.RaiseAndSetIfChanged(ref _parameters, value);
    }

    private async Task OnStopTestJob()
    {
        try
        {
            await _testJobService.StopTestJob();
        }
        catch (CloudOperationException ex)
        {
            _dialogService.ShowError($"There was a problem stopping the runbook test job. {ex.Message}", null);
        }
    }

    private async Task OnSuspendTestJob()
    {
        try
        {
            await _testJobService.SuspendTestJob();
        }
        catch (CloudOperationException ex)
        {
            _dialogService.ShowError($"There was a problem suspending the runbook test job. {ex.Message}", null);
        }
    }

    private async Task OnViewLastTest()
    {
        try
        {
            using (ShowBusyCursor())
            {
                var testJob = await _testJobService.ViewLastTest();
                // Replaces Parameters with the last job's values. When there is no job, or the job
                // has no parameters, an empty dictionary is used.
                Parameters = testJob?.Parameters?.ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, string>();
            }
        }
        catch (CloudOperationException ex)
        {
            ShowError($"There was a problem retrieving the last test job. {ex.Message}");
        }
    }

    private IDictionary<string, string>? ShowTestJobParametersDialog(IReadOnlyDictionary<string, string>? values)
    {
        // ValueOrDefault turns an empty optional result from the dialog into null, which
        // OnStartTestJob treats as a cancel.
        return _dialogService.ShowRunbookTestJobParametersDialog(_testJobService.Runbook, values)
                             .ValueOrDefault();
    }
}
