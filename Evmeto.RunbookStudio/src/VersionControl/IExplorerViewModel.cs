/*
 * Disposable explorer holding a read-only collection of group panels, with methods that bring the
 * merge-conflict, file-change or active-repository pane forward.
 */
using System;
using System.Collections.ObjectModel;
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IExplorerViewModel : IDisposable
    {
        ReadOnlyObservableCollection<IGroupViewModel> Panels { get; }

        void ShowMergeConflictsPane();
        void ShowFileChangesPane();
        void ShowActiveRepositoryPane();
    }
}
