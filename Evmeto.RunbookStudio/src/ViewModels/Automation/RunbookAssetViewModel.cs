/*
 * Wraps one runbook asset of an automation account for the UI, exposing its state, type and tags,
 * plus reactive commands that open, publish, test, start, schedule, tag or insert the runbook. The
 * constructor validates its dependencies and then builds each command through a private Create
 * method. Each of those commands forwards the real work to AutomationAccount with the Runbook
 * model and sends failures from ThrownExceptions to ShowError. Most can-execute conditions are
 * snapshots of the runbook state taken at construction, in some cases combined with the live
 * IsConnected value, so enablement reflects the state the runbook had when this view model was
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    /// <summary>
    /// Implements IRunbookActivityFactory through CreateActivity and IHasTaskScreen through
    /// CreateTaskScreen, on top of the shared asset behaviour inherited from
    /// AutomationAssetViewModel.
    /// </summary>
    public class RunbookAssetViewModel : AutomationAssetViewModel, IRunbookAssetViewModel, IRunbookActivityFactory, IHasTaskScreen
    {
        private readonly IDialogService _dialogService;
        private readonly IDocumentManager _documentManager;
        private readonly IViewModelFactory _viewModelFactory;

        /// <summary>
        /// Backing field for SelectedGroupIndex; it starts at 0.
        /// </summary>
        private int _selectedGroupIndex;

        public RunbookAssetViewModel(IAutomationAccountViewModel parent, RunbookAsset runbook, IDialogService dialogService, IDocumentManager documentManaer, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base(parent, runbook, messageService)
        {
            // Runbook must be assigned before the commands are built, because their can-execute
            // snapshots and FormatTags all read it.
            Runbook = EnsureArg.IsNotNull(runbook, nameof(runbook));
            _documentManager = Ensure.Any.IsNotNull(documentManaer, nameof(documentManaer));
            _viewModelFactory = EnsureArg.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            // The base constructor has already received messageService by the time this check
            // runs.
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            // Several commands below read HasDraftVersion, HasPublishedVersion, SyncStatus or
            // RunbookType once while they are being created, so later changes to those values are
            // not reflected in their enabled state.
            AddToRunbook = CreateAddInvokeRunbookCommand();
            OpenRunbook = CreateOpenPublishedVersionCommand();
            OpenRunbookDraft = CreateOpenDraftVersionCommand();
            PublishRunbook = CreatePublishCommand();
            StartTestJob = CreateStartTestJobCommand();
            StartJob = CreateStartJobCommand();
            ScheduleRunbook = CreateScheduleRunbookJobCommand();

            EditTags = ReactiveCommand.Create(OnEditTags);
            // Tags is formatted once here; running EditTags does not reassign it.
            Tags = FormatTags();
        }

        public ReactiveCommand<Unit, Unit> EditTags { get; }

        public bool HasDraftVersion => RunbookState.IsDraftVersionAvailable();

        public bool HasPublishedVersion => RunbookState.IsPublishedVersionAvailable();

        /// <summary>
        /// True when the runbook has at least one tag.
        /// </summary>
        public bool IsTagged => Runbook.Tags.Any();

        public ReactiveCommand<Unit, Unit> OpenRunbook { get; }

        public ReactiveCommand<Unit, Unit> OpenRunbookDraft { get; }

        public ReactiveCommand<Unit, Unit> PublishRunbook { get; }

        public RunbookState RunbookState => Runbook.RunbookState;

        public RunbookType RunbookType => Runbook.RunbookType;

        public ReactiveCommand<Unit, Unit> ScheduleRunbook { get; }

        public ReactiveCommand<Unit, Unit> StartJob { get; }

        public ReactiveCommand<Unit, Unit> StartTestJob { get; }

        public string Tags { get; }

        public int SelectedGroupIndex
        {
            get => _selectedGroupIndex;
            // RaiseAndSetIfChanged raises PropertyChanged only when the new index differs from the
            // stored one.
            set => this.RaiseAndSetIfChanged(ref _selectedGroupIndex, value);
        }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        public RunbookAsset Runbook { get; }

        /// <summary>
        /// Checks if the runbook can be copied to another account
        /// </summary>
        /// <param name="destination">Target destination</param>
        /// <returns></returns>
        public override bool CanCopy(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));

            // A runbook in the New state is never copyable; for any other state, the destination
            // decides based on the runbook model.
            return RunbookState != RunbookState.New
                   && destination.CanCopy(Runbook);
        }

        /// <summary>
        /// Copies a runbook to another account
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        public override async Task CopyAssetAsync(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));
            await destination.CopyAssetAsync(Runbook);
        }

        /// <summary>
        /// Creates an activity instance that invokes the runbook as an activity
        /// </summary>
        /// <returns></returns>
        public Activity CreateActivity(Point? position = null)
        {
            // The activity type carries the runbook name, its parameters and a list copy of its
            // output types, so the activity exposes the runbook's signature.
            var activityType = new InvokeRunbookActivityType(Name)
            {
                Parameters = Runbook.Parameters,
                OutputTypes = Runbook.OutputTypes.ToList()
            };

            // Position stays null when no drop point is given.
            return new InvokeRunbookActivity(activityType, null) { Position = position };
        }

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            // The factory receives this view model and builds the task screen from it.
            return _viewModelFactory.CreateTaskViewModel(this);
        }

        /// <summary>
        /// Deletes the runbook
        /// </summary>
        protected override async Task OnDelete()
        {
            await AutomationAccount.DeleteAsync(Runbook);
        }


        /// <summary>
        /// For a workflow-capable runbook the condition is a constant false, so the command is
        /// never executable. For any other runbook it follows the document manager's ActiveDocument
        /// and is enabled only while that document is a runbook view model that also does not
        /// support workflows. Any other active document, including null, disables it.
        /// </summary>
        private ReactiveCommand<Point?, Unit> CreateAddInvokeRunbookCommand()
        {
            // don't allow invoke workflow as an activity
            IObservable<bool> isValid = RunbookType.SupportsWorkflow()
                ? Observable.Return(false)
                : this.WhenAnyValue(x => x._documentManager.ActiveDocument)
                      .Select(x => x is IRunbookViewModel runbook &&
                                   runbook.RunbookType.SupportsWorkflow() == RunbookType.SupportsWorkflow());
            
            // Builds the same kind of activity as CreateActivity, but assigns the OutputTypes
            // collection as is rather than a list copy.
            ReactiveCommand<Point?, Unit> command = ReactiveCommand.Create<Point?>(position =>
            {
                var activityType = new InvokeRunbookActivityType(Name)
                {
                    Parameters = Runbook.Parameters,
                    OutputTypes = Runbook.OutputTypes
                };

                var activity = new InvokeRunbookActivity(activityType, null)
                {
                    Position = position
                };

                // Errors are reported through ThrownExceptions, like the other commands.
                AutomationAccount.AddActivityToRunbook(activity);
            }, isValid);

            command.ThrownExceptions.Subscribe(ShowError);

            return command;
        }

        private ReactiveCommand<Unit, Unit> CreateOpenDraftVersionCommand()
        {
            // Observable.Return emits this single value, so the command's enabled state stays
            // fixed for the lifetime of this view model.
            IObservable<bool> isValid = Observable.Return(HasDraftVersion);
            ReactiveCommand<Unit, Unit> command = ReactiveCommand.CreateFromTask(async _ => await AutomationAccount.OpenRunbookDraftAsync(Runbook), isValid);

            command.ThrownExceptions.Subscribe(ShowError);

            return command;
        }

        private ReactiveCommand<Unit, Unit> CreateOpenPublishedVersionCommand()
        {
            // Same fixed snapshot as the draft command, but based on whether a published version
            // exists.
            IObservable<bool> isValid = Observable.Return(HasPublishedVersion);
            ReactiveCommand<Unit, Unit> command = ReactiveCommand.CreateFromTask(async _ => await AutomationAccount.OpenRunbookAsync(Runbook), isValid);

            command.ThrownExceptions.Subscribe(ShowError);

            return command;
        }

        private ReactiveCommand<Unit, Unit> CreatePublishCommand()
        {
            // Enabled only while connected and, as of construction, a draft exists and SyncStatus
            // is valid. CombineLatest re-evaluates on every IsConnected change, but the second
            // input never emits after its single value.
            IObservable<bool> hasDraftByState = Observable.Return(HasDraftVersion && SyncStatus.IsValid());
            IObservable<bool> isValid = Observable.CombineLatest(this.WhenAnyValue(x => x.IsConnected),
                                                                 hasDraftByState,
                                                                 (x, y) => x && y);

            ReactiveCommand<Unit, Unit> command = ReactiveCommand.CreateFromTask(async _ => await AutomationAccount.PublishRunbookAsync(Runbook), isValid);

            command.ThrownExceptions.Subscribe(ShowError);

            return command;
        }

        private ReactiveCommand<Unit, Unit> CreateScheduleRunbookJobCommand()
        {
            // Unlike starting a job, scheduling does not depend on IsConnected; it only needs a
            // published version and a valid SyncStatus at construction.
            IObservable<bool> modelValidation = Observable.Return(HasPublishedVersion && SyncStatus.IsValid());

            ReactiveCommand<Unit, Unit> command = ReactiveCommand.Create(() => AutomationAccount.CreateOrUpdateJobSchedule(Runbook, null), modelValidation);

            command.ThrownExceptions.Subscribe(ShowError);

            return command;
        }

        private ReactiveCommand<Unit, Unit> CreateStartJobCommand()
        {
            // Starting a job requires a published version, while the test job below requires a
            // draft; both also need a live connection and a valid SyncStatus.
            IObservable<bool> modelValidation = Observable.Return(HasPublishedVersion && SyncStatus.IsValid());
            IObservable<bool> isValid = Observable.CombineLatest(this.WhenAnyValue(x => x.IsConnected),
                                                                 modelValidation,
                                                                 (x, y) => x && y);

            ReactiveCommand<Unit, Unit> command = ReactiveCommand.Create(() => AutomationAccount.StartRunbookJob(Runbook), isValid);

            command.ThrownExceptions.Subscribe(ShowError);

            return command;
        }

        private ReactiveCommand<Unit, Unit> CreateStartTestJobCommand()
        {
            IObservable<bool> modelValidation = Observable.Return(HasDraftVersion && SyncStatus.IsValid());
            IObservable<bool> isValid = Observable.CombineLatest(this.WhenAnyValue(x => x.IsConnected),
                                                                 modelValidation,
                                                                 (x, y) => x && y);

            ReactiveCommand<Unit, Unit> command = ReactiveCommand.Create(() => AutomationAccount.StartRunbookTestJob(Runbook), isValid);

            command.ThrownExceptions.Subscribe(ShowError);

            return command;
        }

        private string FormatTags()
        {
            // Tags are sorted by key and joined as "key : value" pairs. For tags env=prod and
            // app=web the result is "app : web, env : prod"; a runbook without tags yields an
            // empty string.
            IEnumerable<string> formattedTags = Runbook.Tags.OrderBy(x => x.Key)
                                                            .Select(x => $"{x.Key} : {x.Value}");

            return string.Join(", ", formattedTags);
        }

        private void OnEditTags()
        {
            bool? result = _dialogService.ShowRunbookTagsDialog(Runbook);
            // Only an explicit true from the dialog shows the task screen; false or null leaves
            // the view as it is.
            if (result == true)
            {
                ShowTaskScreen();
            }
        }
    }
}
