/*
 * Collection view model for variable assets; its only addition to the shared collection base is a
 * Create command.
 */
using System.Reactive;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class VariableAssetsViewModel : AutomationAssetCollectionViewModel<Models.VariableAsset>
    {
        public VariableAssetsViewModel(IAutomationAccountViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base("Variables", parent, messageService, viewModelFactory)
        {
            // Calls the account's CreateOrUpdateVariable with null instead of an existing
            // variable; the command has no can-execute condition.
            Create = ReactiveCommand.Create(() => parent.CreateOrUpdateVariable(null));
        }

        public ReactiveCommand<Unit, Unit> Create { get; }
    }
}
