/*
 * Shows the job schedules of one runbook as a group, sorted by schedule name, each wrapped in a
 * JobScheduleViewModel bound on the UI thread. A count of the same source feeds Count, which in
 * turn rewrites DisplayName, for example "Job Schedules (3)" for three schedules. A command asks
 * the parent to create a schedule and is enabled only when the runbook had a published version at
 * construction. The list and count subscriptions are disposed with the group.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class JobScheduleListViewModel : GroupViewModel, IJobScheduleListViewModel
    {
        /// <summary>
        /// Filled by Bind in the constructor; changes arrive on the main thread.
        /// </summary>
        private readonly ReadOnlyObservableCollection<JobScheduleViewModel> _jobShedules;
        private readonly ReactiveCommand<Unit, Unit> _createSchedule;
        private readonly ObservableAsPropertyHelper<int> _count;
        private JobScheduleViewModel _selectedItem;
        private readonly IDisposable _cleanUp;

        public JobScheduleListViewModel(IAutomationAccountViewModel parent,
                      RunbookAsset runbook,
                      IMessageService messageService) : base(messageService, "Job Schedules")
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            Icon = Glyphs.ScheduleLarge;

            // The parent's keyed schedule stream is consumed twice: once for the sorted list and
            // once for the count.
            var jobSchedulesSource = parent.ConnectJobSchedules(runbook);

            // RemoveKey turns the keyed cache into a list so order can be kept, Transform builds
            // one view model per schedule, and ObserveOn comes before Bind so the bound collection
            // changes only on the UI thread.
            var jobSchedulesStream = jobSchedulesSource
                .Sort(SortExpressionComparer<JobSchedule>.Ascending(x => x.ScheduleName))
                .RemoveKey()
                .Transform(x => new JobScheduleViewModel(parent, x, messageService))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _jobShedules)
                .Subscribe();

            // Counts the source independently of sorting; Count reads 0, the int default, until
            // the first value arrives on the main thread.
            _count = jobSchedulesSource
                    .ForAggregation()
                    .Count()
                    .ToProperty(this, nameof(Count), scheduler: RxApp.MainThreadScheduler);

            // Need to subscribe to count to update the name, convert int to displayname format using Select
            this.WhenAnyValue(x => x.Count)
                .Select(count => string.Format("Job Schedules ({0})", count))
                .BindTo(this, x => x.DisplayName);


            // Observable.Return emits a single value taken now, so the command's enabled state
            // does not follow later publishing of the runbook.
            var canScheduleRunbook = Observable.Return(runbook.RunbookState.IsPublishedVersionAvailable());

            // Passes null in place of an existing schedule, which is the create path this command
            // is for.
            _createSchedule = ReactiveCommand.Create(() => { parent.CreateOrUpdateJobSchedule(runbook, null); }, canScheduleRunbook);

            // Handling ThrownExceptions turns a failing parent call into an error message with the
            // exception text instead of an unhandled ReactiveUI error.
            _createSchedule.ThrownExceptions.Subscribe(ex => messageService.ShowError("Failed to schedule runbook. " + ex.Message));

            // Releases the list pipeline and the count helper together.
            _cleanUp = new CompositeDisposable(jobSchedulesStream, _count);
        }

        /// <summary>
        /// Gets the job schedules
        /// </summary>
        public ReadOnlyObservableCollection<JobScheduleViewModel> JobSchedules => _jobShedules;

        /// <summary>
        /// Command to create a new schedule for the parent runbook
        /// </summary>
        public ICommand NewSchedule => _createSchedule;

        public int Count => _count.Value;

        /// <summary>
        /// The currently selected job schedule
        /// </summary>
        public JobScheduleViewModel SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }
    }
}
