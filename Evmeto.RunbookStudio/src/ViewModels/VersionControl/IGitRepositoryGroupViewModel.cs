/*
 * A named, positioned, disposable group of repository view models, exposed as a read-only
 * observable collection.
 */
using System;
using System.Collections.ObjectModel;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitRepositoryGroupViewModel : IDisposable
    {
        string Name { get; }
        int Position { get; }
        ReadOnlyObservableCollection<IGitRepositoryViewModel> Repositories { get; }
    }
}
