/*
 * Represents the "Credentials" group of an automation account. Its only extra member is Create,
 * which asks the parent account to create a credential.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;
using System.Reactive;
using static EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class CredentialAssetsViewModel : AutomationAssetCollectionViewModel<CredentialAsset>
    {
        public CredentialAssetsViewModel(IAutomationAccountViewModel parent,
                                         IMessageService messageService,
                                         IViewModelFactory viewModelFactory)
            : base("Credentials", parent, messageService, viewModelFactory)
        {
            Create = ReactiveCommand.Create(() =>
            {
                // Null means there is no existing credential to edit, matching how the connections
                // group starts a new item.
                parent.CreateOrUpdateCredential(null);
            });
        }

        public ReactiveCommand<Unit, Unit> Create { get; }
    }
}
