/*
 * A merge conflict panel that lists conflicted entries and staged file changes as two read-only
 * observable collections. Each list has a total count and a selected count. The panel offers
 * commands to resolve all or selected entries and to unstage all or selected entries. Commit uses
 * the editable CommitMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IMergeConflictPanelViewModel : IReactiveObject, IDisposable
    {
        ReactiveCommand<Unit, Unit> Commit { get; }
        string CommitMessage { get; set; }
        int ConflictedCount { get; }
        ReadOnlyObservableCollection<IMergeConflictViewModel> ConflictedEntries { get; }

        int ConflictedSelectedCount { get; }
        ReactiveCommand<Unit, Unit> ResolveAll { get; }
        int StagedCount { get; }
        ReadOnlyObservableCollection<IFileChangeViewModel> StagedEntries { get; }
        int StagedSelectedCount { get; }
        ReactiveCommand<Unit, Unit> ResolveSelected { get; }
        ReactiveCommand<Unit, Unit> UnstageAll { get; }
        ReactiveCommand<Unit, Unit> UnstageSelected { get; }
    }
}
