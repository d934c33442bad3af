/*
 * A grouped, displayable list of changed files exposed as a read-only observable collection. It
 * reports how many entries exist and how many are selected, and carries an amend flag and a Commit
 * command.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IFileChangesViewModel: IGroupViewModel, IHaveDisplayName
    {
        int ChangeCount { get; }

        ReadOnlyObservableCollection<IFileChangeViewModel> ChangedFiles { get; }

        ReactiveCommand<Unit, Unit> Commit { get; }

        bool IsAmending { get; set; }

        int SelectedCount { get; }
    }
}
