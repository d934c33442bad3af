/*
 * Edits the link between a runbook and an Automation schedule, and saves it as a job schedule
 * through the Azure service. The constructor loads the form fields from an existing job schedule,
 * if one is given. It then subscribes to the account's job schedules and schedule assets, so the
 * Schedules list stays current. The list holds only enabled schedules that no other job schedule
 * for this runbook already uses. DoSave copies the form fields into the job schedule and sends it
 * to the service, and Dispose ends the subscription.
 */
namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Cloud;
    using Common;
    using Common.Exceptions;
    using Common.Extensions;
    using DynamicData;
    using DynamicData.Binding;
    using EnsureThat;
    using Helpers;
    using Interfaces;
    using Models;
    using ReactiveUI;
    using Runbook;
    using Services;
    using Validators;

    public class AddOrUpdateJobScheduleViewModel : RunbookJobViewModelBase
    {
        #region Fields

        /// <summary>
        /// One validator instance is shared by every view model of this type.
        /// </summary>
        private static readonly FluentValidation.IValidator<AddOrUpdateJobScheduleViewModel> Validator = new CreateJobScheduleValidator();
        private readonly AutomationAccount _automationAccount;
        private readonly IDisposable _cleanup;
        /// <summary>
        /// Filled once in the constructor, with "Azure" first and then the hybrid worker group
        /// names.
        /// </summary>
        private readonly List<string> _hosts = new List<string>();
        private readonly RunbookAsset _runbookAsset;
        /// <summary>
        /// Assigned by the Bind call in the constructor and updated on the UI thread while the
        /// subscription in _cleanup is alive.
        /// </summary>
        private readonly ReadOnlyObservableCollection<string> _schedules;
        private readonly IAzureService _azureService;
        private string _runOn;

        private string _scheduleName;

        #endregion

        #region Constructors and Destructors

        public AddOrUpdateJobScheduleViewModel(
            AutomationAccount automationAccount,
            RunbookAsset runbookAsset,
            IAzureService azureService,
            IMessageService messageService,
            JobSchedule jobSchedule = default(JobSchedule))
            : base(runbookAsset, runbookAsset?.Parameters ?? new List<Parameter>(), messageService, jobSchedule?.Parameters)
        {
            _runbookAsset = EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));
            _automationAccount = EnsureArg.IsNotNull(automationAccount, nameof(automationAccount));
            // _azureService has to be assigned before FindHybridWorkers runs further down, because
            // that method reads the field.
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));
            JobSchedule = jobSchedule;

            // The initial values are set without raising property change notifications.
            using (SuppressChangeNotifications())
            {
                ScheduleName = jobSchedule?.ScheduleName;
                // When there is no existing job schedule, or it has no RunOn value, the job runs
                // on "Azure".
                RunOn = JobSchedule?.RunOn ?? "Azure";
            }

            // Each change to this runbook's job schedules yields a new predicate. StartWith
            // supplies an empty list first, so every enabled schedule is offered before the first
            // result arrives.
            var scheduleFilter =
                azureService.Connect<JobSchedule>(automationAccount)
                    .Filter(x => x.RunbookName.EqualsIgnoreCase(runbookAsset.Name))
                    .ToCollection()
                    .StartWith(new List<JobSchedule>())
                    .Select(BuildScheduleFilter);

            // Applies the latest predicate from scheduleFilter to the enabled schedules. Only
            // their names are kept, sorted in ascending order. The numbers 100 and 25 are the
            // change counts above which the sorted list and the bound list are reset instead of
            // patched.
            var scheduleLoader =
                azureService.Connect<ScheduleAsset>(automationAccount)
                    .Filter(x => x.IsEnabled)
                    .Filter(scheduleFilter)
                    .Transform(x => x.Name)
                    .Sort(SortExpressionComparer<string>.Ascending(x => x), SortOptimisations.None, 100)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _schedules, 25)
                    .Subscribe();

            var hosts = FindHybridWorkers(automationAccount);

            // "Azure" is listed ahead of the hybrid worker group names.
            _hosts.AddRange(hosts.Select(x => x.Name).StartWith("Azure"));

            // Only the schedule subscription is held here, so Dispose stops it.
            _cleanup = new CompositeDisposable(scheduleLoader);
        }

        #endregion

        #region Public Properties

        [NoChangeTracking]
        public JobSchedule JobSchedule { get; private set; }

        [NoChangeTracking]
        public ReadOnlyObservableCollection<string> Schedules => _schedules;
        [NoChangeTracking]

        public IEnumerable<string> Hosts => _hosts;

        public string RunOn
        {
            get { return _runOn; }

            set { this.RaiseAndSetIfChanged(ref _runOn, value); }
        }

        public string ScheduleName
        {
            get { return _scheduleName; }

            set { this.RaiseAndSetIfChanged(ref _scheduleName, value); }
        }
        #endregion

        #region Public Methods and Operators

        protected override async Task<bool?> DoSave()
        {
            try
            {
                // A new job schedule gets a fresh Guid and the account id. An existing one is
                // updated in place.
                JobSchedule = JobSchedule ?? new JobSchedule(Guid.NewGuid(), _automationAccount.Id);
                JobSchedule.RunbookName = _runbookAsset.Name;
                JobSchedule.RunOn = RunOn;
                JobSchedule.ScheduleName = ScheduleName;
                // Clearing the parameters first replaces the old values, so a parameter removed in
                // the form is removed from the job schedule too.
                JobSchedule.Parameters.Clear();
                JobSchedule.Parameters.AddRange(ParameterValues);

                await _azureService.CreateOrUpdateAutomationResource(JobSchedule);
                return true;
            }
            catch (CloudOperationException err)
            {
                // Cloud failures are rethrown as RunbookStudioException, with the runbook and the
                // service message in the text.
                throw new RunbookStudioException($"Failed to schedule job for runbook {_runbookAsset}. {err.Message}", err);
            }
        }

        protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanup.Dispose();
            base.Dispose(disposing);
        }

        public IEnumerable<HybridWorkerGroup> FindHybridWorkers(CloudResource parent)
        {
            EnsureArg.IsNotNull(parent, nameof(parent));

            // The parent argument is only checked for null. The groups are always listed for the
            // account given to the constructor.
            return _azureService.ListAssets<HybridWorkerGroup>(_automationAccount);
        }

        private Func<ScheduleAsset, bool> BuildScheduleFilter(IReadOnlyCollection<JobSchedule> jobSchedules)
        {
            // The current JobSchedule is compared by reference, so its own schedule stays
            // available when editing. For example, if another job schedule uses "Nightly", the
            // schedule asset "nightly" is hidden, because the name match ignores case.
            return schedule => !jobSchedules.Any(x => x != JobSchedule && x.ScheduleName.EqualsIgnoreCase(schedule.Name));
        }

        #endregion
    }
}
