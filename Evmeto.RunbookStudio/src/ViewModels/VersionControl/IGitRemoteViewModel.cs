using System;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    /// <summary>
    /// Tree node for one remote of the active repository: fetch from it, edit or remove it.
    /// </summary>
    public interface IGitRemoteViewModel : ITreeNodeViewModel
    {
        ReactiveCommand<Unit, Unit> Fetch { get; }
        ReactiveCommand<Unit, bool?> Update { get; }
        ReactiveCommand<Unit, Unit> Remove { get; }
        Uri Url { get; }
    }
}
