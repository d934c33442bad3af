/*
 * Lists the runbooks of an automation account, passing the label "Runbooks", its parent account
 * view model and its services to the generic asset collection base.
 */
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class RunbookAssetsViewModel : AutomationAssetCollectionViewModel<RunbookAsset>
    {
        public RunbookAssetsViewModel(IAutomationAccountViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base("Runbooks", parent, messageService, viewModelFactory)
        {
        }
    }
}
