/*
 * Dialog model for editing a schedule's enabled flag and description, with its name and expiry
 * shown read-only. Values are copied from the schedule at construction. DoSave writes the edits
 * onto that same schedule object and uploads it through the Azure service. It returns true on
 * success, and false after showing any CloudOperationException through the dialog service.
 */
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    [UsedImplicitly]
    public class UpdateScheduleAssetViewModel : SaveDialogWindowBase
    {
        private readonly AutomationAccount _automationAccount;
        private readonly IAzureService _azureService;
        private readonly IDialogService _dialogService;

        private string _description;
        private bool _isEnabled;

        public UpdateScheduleAssetViewModel(AutomationAccount automationAccount,  IAzureService azureService, IDialogService dialogService, IMessageService messageService, ScheduleAsset schedule=null)
            : base(messageService)
        {
            _automationAccount = EnsureArg.IsNotNull(automationAccount, nameof(automationAccount));
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            Schedule = schedule;

            // When no schedule is given, the defaults are an empty name, no expiry, enabled, and
            // an empty description.
            ScheduleName = Schedule?.Name ?? string.Empty;
            ExpirationDate = Schedule?.ExpiryTime;

            // These initial assignments raise no property-change notifications.
            using (SuppressChangeNotifications())
            {
                IsEnabled = Schedule?.IsEnabled ?? true;
                Description = Schedule?.Description ?? string.Empty;
            }
        }

        public ScheduleAsset Schedule { get; private set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }
        
        public string ScheduleName { get; }
        public DateTimeOffset? ExpirationDate { get; }

        protected override async Task<bool?> DoSave()
        {
            try
            {
                // The caller's schedule object is modified before the upload, so it keeps the
                // edits even when the upload fails.
                Schedule.IsEnabled = IsEnabled;
                Schedule.Description = Description;

                await _azureService.CreateOrUpdateAutomationResource(Schedule);

                return true;
            }
            catch (CloudOperationException e)
            {
                // Only CloudOperationException is turned into an error dialog and a false result;
                // any other exception leaves DoSave.
                _dialogService.ShowError($"Failed to upload schedule to {_automationAccount}. Details: {e.Message}");

                return false;
            }
        }
    }
}
