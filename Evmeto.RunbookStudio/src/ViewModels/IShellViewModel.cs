/*
 * Main shell contract: a busy flag with status text, a read-only list of open documents, and
 * methods that activate a task screen or one of three version-control panes. These pane methods
 * parallel the Show methods on IExplorerViewModel.
 */
using System;
using System.Collections.ObjectModel;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.ViewModels
{
    public interface IShellViewModel : IDisposable
    {
        string BusyStatus { get; set; }

        ReadOnlyObservableCollection<IDocumentViewModel> Documents { get; }

        bool IsBusy { get; set; }

        void ActivateTaskScreen(Interfaces.IRunbookStudioScreen viewModel);

        void ActivateActiveRepositoryPane();
        void ActivateFileChangesPane();
        void ActivateMergeConflictPane();
    }
}
