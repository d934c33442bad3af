/*
 * Lists repository group view models read-only, alongside a Browse command and a separate
 * RepositoryCount integer; disposable.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface IGitRepositoryListViewModel : IDisposable
    {
        ReadOnlyObservableCollection<VersionControl.IGitRepositoryGroupViewModel> Repositories { get; }

        ReactiveCommand<Unit, Unit> Browse { get; }

        int RepositoryCount { get; }
    }
}
