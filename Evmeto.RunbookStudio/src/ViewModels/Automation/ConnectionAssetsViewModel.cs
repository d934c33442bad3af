/*
 * Represents the "Connections" group of an automation account. Create asks the parent account to
 * open a new-connection flow, and any failure is reported with the account's name.
 * UpdateLicenseKeys runs the account's license key update.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;
using System;
using System.Reactive;
using static EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class ConnectionAssetsViewModel : AutomationAssetCollectionViewModel<ConnectionAsset>
    {
        public ConnectionAssetsViewModel(IAutomationAccountViewModel parent,
                                         IMessageService messageService,
                                         IViewModelFactory viewModelFactory)
            : base("Connections", parent, messageService, viewModelFactory)
        {
            Any.IsNotNull(parent, nameof(parent));
            Any.IsNotNull(messageService, nameof(messageService));
            Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Create = ReactiveCommand.Create(() =>
            {
                // Passing null means there is no existing connection, which the error text below
                // treats as creating a new one.
                parent.CreateOrUpdateConnection(null);
            });

            Create.ThrownExceptions
                .Subscribe(ex =>
                {
                    // The parent name is read when the error happens, so the message shows the
                    // account's current name.
                    var message = $"Failed to upload new connection to {parent.Name}. {ex.Message}";
                    messageService.ShowError(message);
                });

            // AutomationAccount comes from the base class and is bound as a method group here;
            // each execution starts a new UpdateLicenseKeysAsync task.
            UpdateLicenseKeys = ReactiveCommand.CreateFromTask(AutomationAccount.UpdateLicenseKeysAsync);
        }

        public ReactiveCommand<Unit, Unit> Create { get; }

        public ReactiveCommand<Unit, Unit> UpdateLicenseKeys { get; }
    }
}
