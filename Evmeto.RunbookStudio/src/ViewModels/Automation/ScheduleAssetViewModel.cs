/*
 * Wraps one schedule asset of an automation account for display, copying and editing, and lets the
 * user switch the schedule on or off. The constructor takes the enabled state and the formatted
 * next run time from the model, then builds Enable and Disable commands that update the local flag
 * and ask the parent account to apply the change. Failures from either command are reported
 * through the message service. Copy, save and delete are passed to the destination collection or
 * the owning account.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class ScheduleAssetViewModel : AutomationAssetViewModel
    {
        private readonly IAutomationAccountViewModel _parent;
        private bool _isEnabled;

        public ScheduleAssetViewModel(IAutomationAccountViewModel parent, ScheduleAsset schedule, IMessageService messageService) : base(parent, schedule, messageService)
        {
            _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
            Schedule = Ensure.Any.IsNotNull(schedule, nameof(schedule));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            // The flag starts from the model, and after that the Enable and Disable commands are
            // the only code here that changes it.
            IsEnabled = schedule.IsEnabled;
            // Local time in the invariant "G" pattern (month/day/year, 24-hour time). When the
            // model has no next run, the text "Expired" is shown instead.
            NextRun = schedule.NextRun
                    ?.ToLocalTime()
                    .ToString("G", CultureInfo.InvariantCulture)
                ?? "Expired";

            Enable = ReactiveCommand.CreateFromTask(async _ =>
            {
                // The assignment inside the argument sets IsEnabled to true, which raises a
                // change, before the call to the parent starts; the handler below shows a message
                // but does not put the flag back.
                await _parent.EnableScheduleAsync(schedule, IsEnabled = true);
            });
            Enable.ThrownExceptions.Subscribe(ex =>
            {
                var message = $"Failed to enable schedule. Details: Details: {ex.Message}";
                messageService.ShowError(message);
            });

            Disable = ReactiveCommand.CreateFromTask(async _ =>
            {
                // As with Enable, the flag is set to false before the parent call is awaited.
                await _parent.EnableScheduleAsync(schedule, IsEnabled = false);
            });
            Disable.ThrownExceptions.Subscribe(ex =>
            {
                var message = $"Failed to disable schedule. Details: Details: {ex.Message}";
                messageService.ShowError(message);
            });
        }

        public ScheduleAsset Schedule { get; }
        public ReactiveCommand<Unit, Unit> Enable { get; }
        public ReactiveCommand<Unit, Unit> Disable { get; }
        public string NextRun { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            // RaiseAndSetIfChanged raises PropertyChanged only when the new value differs, so
            // setting the same state again notifies no one.
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        /// <summary>
        /// The destination collection decides whether it can accept this schedule model.
        /// </summary>
        public override bool CanCopy(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));

            return destination.CanCopy(Schedule);
        }

        /// <summary>
        /// The destination receives the schedule model itself; a null destination throws before
        /// anything is awaited.
        /// </summary>
        public override async Task CopyAssetAsync(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));

            await destination.CopyAssetAsync(Schedule);
        }

        /// <summary>
        /// Synchronous, while OnDelete is awaited.
        /// </summary>
        protected override void OnCreateOrUpdate()
        {
            AutomationAccount.CreateOrUpdateSchedule(Schedule);
        }

        protected override async Task OnDelete()
        {
            await AutomationAccount.DeleteAsync(Schedule);
        }
    }
}
