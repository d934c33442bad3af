/*
 * Pairs a RunbookAsset with its IAutomationAccountViewModel, adding the AddToRunbook command and
 * the task screen contract.
 */
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IRunbookAssetViewModel : IRunbookActivityFactory, IHasTaskScreen
    {
        IAutomationAccountViewModel AutomationAccount { get;}
        RunbookAsset Runbook { get; }
    }
}
