/*
 * Backs a dialog that creates a new Automation schedule, or edits one passed to the constructor,
 * and uploads it through the Azure service. The constructor copies the schedule's values, or
 * defaults, into bindable properties while change notifications are suppressed. It then wires
 * reactive rules that keep recurrence, frequency, interval and expiry consistent, and that check
 * name uniqueness for new schedules. Validation results are split per property and forwarded to
 * the weekly and monthly child view models. DoSave writes the properties back onto the schedule,
 * dropping recurrence-only values when it does not recur, and shows cloud failures in an error
 * dialog.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Properties;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AddScheduleAssetViewModel : SaveDialogWindowBase
    {
        #region Private Members

        private readonly AutomationAccount _automationAccount;
        private readonly IAzureService _azureService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Static, so one validator instance serves every dialog; DoValidate runs it asynchronously
        /// against this view model.
        /// </summary>
        private static readonly IValidator<AddScheduleAssetViewModel> Validator = new AddOrUpdateScheduleAssetValidator();
        /// <summary>
        /// Starts true. For a new schedule only, it takes the service's answer for each non-empty
        /// name; when editing, no lookup is made and it stays true. Clearing the name keeps the
        /// last answer, because empty names are filtered out.
        /// </summary>
        private bool _isScheduleNameUnique;
        private ScheduleFrequency _frequency;
        private string _scheduleName;
        private string _description;
        private DateTimeOffset? _startTime;
        private DateTimeOffset? _expiryTime;
        private double? _interval;
        private bool _isRecurring;
        private bool _isExpirationSet;

        #endregion

        #region Constructor
        /// <summary>
        /// Passing a schedule puts the dialog in edit mode: the schedule supplies the initial
        /// values, disables the uniqueness lookup, and is the object DoSave changes and uploads.
        /// </summary>
        public AddScheduleAssetViewModel(AutomationAccount automationAccount, IAzureService azureService, IDialogService dialogService, IMessageService messageService, ScheduleAsset schedule = null)
            : base(messageService)
        {
            // Constructor args
            _automationAccount = EnsureThat.EnsureArg.IsNotNull(automationAccount);
            _azureService = EnsureThat.EnsureArg.IsNotNull(azureService);
            _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService);
            Schedule = schedule;

            // Suppressing notifications keeps these initial assignments from reaching handlers;
            // the reactive rules below are attached afterwards, and each receives the current
            // value when it subscribes.
            using (SuppressChangeNotifications())
            {
                ScheduleName = Schedule?.Name ?? string.Empty;
                Description = Schedule?.Description ?? string.Empty;
                Frequency = Schedule?.Frequency ?? ScheduleFrequency.OneTime;
                IsRecurring = Frequency != ScheduleFrequency.OneTime;
                Interval = Schedule?.Interval ?? 1;
                // A new schedule defaults to a start 30 minutes after the current UTC time,
                // rounded by ToNearestMinute.
                StartTime = Schedule?.StartTime ?? DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(30);
                ExpiryTime = Schedule?.ExpiryTime;
                // An existing schedule that has an expiry opens with the expiry switch on.
                IsExpirationSet = Schedule?.ExpiryTime != null;
                WeeklySchedule = new WeeklyScheduleViewModel(Schedule?.AdvancedSchedule);
                MonthlySchedule = new MonthlyScheduleViewModel(Schedule?.AdvancedSchedule);
            }

            // Name uniqueness
            this.WhenAnyValue(x => x.ScheduleName)
                .Where(x => schedule == null && x.IsNotNullOrEmpty())
                .Select(x => _azureService.IsResourceNameUnique<ScheduleAsset>(automationAccount, x))
                .StartWith(true)
                .BindTo(this, x => x.IsScheduleNameUnique);

            // Switching recurrence on while the frequency is still one-time selects every 1 hour,
            // so a recurring schedule never carries the OneTime frequency.
            this.WhenAnyValue(x => x.IsRecurring)
                .Where(x => x && Frequency == ScheduleFrequency.OneTime)
                .Subscribe(_ =>
                           {
                               Interval = 1;
                               Frequency = ScheduleFrequency.Hour;
                           });

            // Set expiry time when enabled
            this.WhenAnyValue(x => x.IsExpirationSet)
                .Where(x => x)
                .Select(_ => ExpiryTime ?? StartTime?.AddYears(1))
                .BindTo(this, x => x.ExpiryTime);

            // Skip(1) ignores the value emitted on subscription, so a loaded schedule keeps its
            // expiry switch; only turning recurrence off later clears it.
            this.WhenAnyValue(x => x.IsRecurring)
                .Skip(1).Where(x => !x)
                .Subscribe(_ => IsExpirationSet = false);

            // Force validation to update when advanced schedule is changed
            this.WhenAnyValue(x => x.WeeklySchedule.Schedule)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(WeeklySchedule)));

            this.WhenAnyValue(x => x.MonthlySchedule.Schedule)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(MonthlySchedule)));

            // Set default expiry time
            this.WhenAnyValue(x => x.IsExpirationSet)
                .Where(x => x && ExpiryTime == null)
                .Subscribe(_ => ExpiryTime = DateTimeOffset.UtcNow.AddYears(1).TrimMilliseconds());
            
            // Forward the weekly and monthly schedule validation status
            this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x.ForProperty(nameof(WeeklySchedule)))
                .BindTo(this, x => x.WeeklySchedule.ValidationResult);

            this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x.ForProperty(nameof(MonthlySchedule)))
                .BindTo(this, x => x.MonthlySchedule.ValidationResult);

            AddPropertiesForValidation(nameof(WeeklySchedule), nameof(MonthlySchedule));
        }

        #endregion

        #region Public Properties
        public ScheduleAsset Schedule { get; private set; }
        /// <summary>
        /// Becomes false once DoSave has run, because DoSave assigns the new schedule before
        /// uploading, even if the upload then fails.
        /// </summary>
        public bool IsNewSchedule => Schedule == null;

        public bool IsExpirationSet
        {
            get => _isExpirationSet;
            set => this.RaiseAndSetIfChanged(ref _isExpirationSet, value);
        }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public DateTimeOffset? ExpiryTime
        {
            get => _expiryTime;
            set => this.RaiseAndSetIfChanged(ref _expiryTime, value);
        }

        public ScheduleFrequency Frequency
        {
            get => _frequency;
            set => this.RaiseAndSetIfChanged(ref _frequency, value);
        }

        public double? Interval
        {
            get => _interval;
            set => this.RaiseAndSetIfChanged(ref _interval, value);
        }

        public bool IsRecurring
        {
            get => _isRecurring;
            set => this.RaiseAndSetIfChanged(ref _isRecurring, value);
        }

        public MonthlyScheduleViewModel MonthlySchedule { get; }

        public string ScheduleName
        {
            get => _scheduleName;
            set => this.RaiseAndSetIfChanged(ref _scheduleName, value);
        }

        public DateTimeOffset? StartTime
        {
            get => _startTime;
            set => this.RaiseAndSetIfChanged(ref _startTime, value);
        }

        public WeeklyScheduleViewModel WeeklySchedule { get; }

        public bool IsScheduleNameUnique
        {
            get => _isScheduleNameUnique;
            set => this.RaiseAndSetIfChanged(ref _isScheduleNameUnique, value);
        }

        #endregion

        #region Protected Methods

        protected override async Task<bool?> DoSave()
        {
            try
            {
                // A new schedule takes the typed name only here; when editing, the passed-in
                // object is changed in place and its name is left as it was.
                Schedule = Schedule ?? new ScheduleAsset(name: ScheduleName, parentResourceId: _automationAccount.Id);
                
                Schedule.IsEnabled = true;
                Schedule.Description = Description;
                Schedule.StartTime = StartTime;
                // A one-time schedule gets no expiry, the OneTime frequency and interval 0,
                // whatever the hidden recurrence fields still hold.
                Schedule.ExpiryTime = IsRecurring && IsExpirationSet ? ExpiryTime : null;
                Schedule.Frequency = IsRecurring ? Frequency : ScheduleFrequency.OneTime;
                // The cast truncates the double interval to a byte, e.g. 2.0 becomes 2, and a null
                // interval stays null.
                Schedule.Interval = IsRecurring ? (byte?)Interval : (byte)0;
               
                // Only weekly and monthly frequencies assign AdvancedSchedule; with any other
                // frequency the schedule keeps whatever AdvancedSchedule it already had.
                if (Frequency == ScheduleFrequency.Week)
                    Schedule.AdvancedSchedule = WeeklySchedule.Schedule;
                else if (Frequency == ScheduleFrequency.Month)
                    Schedule.AdvancedSchedule = MonthlySchedule.Schedule;

                await _azureService.CreateOrUpdateAutomationResource(Schedule);
                return true;
            }
            catch (CloudOperationException ex)
            {
                // Only cloud operation failures are caught, shown and turned into false; any other
                // exception propagates to the caller of DoSave.
                var msg = $"Failed to upload schedule to {_automationAccount}. Details: {ex.Message}";
                _dialogService.ShowError(msg, null);
                return false;
            }
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }
        #endregion
    }
}
