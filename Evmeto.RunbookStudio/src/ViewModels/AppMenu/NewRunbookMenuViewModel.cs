/*
 * Offers one menu command per runbook type. Each command calls the document manager's NewRunbook
 * with its own fixed RunbookType, and none of them takes a parameter or has a can-execute
 * condition.
 */
using System.Windows.Input;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public class NewRunbookMenuViewModel : ReactiveObject
    {
        public NewRunbookMenuViewModel(IDocumentManager documentManager)
        {
            Ensure.Any.IsNotNull(documentManager, nameof(documentManager));

            // Every command captures documentManager in its lambda, so the manager stays
            // referenced for as long as these commands live.
            NewGraphPowerShellWorkflowRunbook = ReactiveCommand.Create(() =>
                documentManager.NewRunbook(RunbookType.GraphPowerShellWorkflow));

            NewPowerShellWorkflowRunbook = ReactiveCommand.Create(() =>
                documentManager.NewRunbook(RunbookType.PowerShellWorkflow));

            NewGraphPowerShellRunbook = ReactiveCommand.Create(() =>
                documentManager.NewRunbook(RunbookType.GraphPowerShell));

            NewPowerShellRunbook = ReactiveCommand.Create(() =>
                documentManager.NewRunbook(RunbookType.PowerShell));

            // The Python command maps to RunbookType.Python2, and no other Python type is offered
            // here.
            NewPythonRunbook = ReactiveCommand.Create(() =>
                documentManager.NewRunbook(RunbookType.Python2));
        }

        public ICommand NewGraphPowerShellRunbook { get; }

        public ICommand NewGraphPowerShellWorkflowRunbook { get; }

        public ICommand NewPowerShellRunbook { get; }

        public ICommand NewPowerShellWorkflowRunbook { get; }

        public ICommand NewPythonRunbook { get; }
    }
}
