/*
 * One changed path with its GitChangeKind, plus commands to copy the path, open it or open its
 * location.
 */
using System.Reactive;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitChangeEntryViewModel : IReactiveObject
    {
        string Path { get; }
        GitChangeKind ChangeStatus { get; }
        ReactiveCommand<Unit, Unit> CopyPath { get; }
        ReactiveCommand<Unit, Unit> OpenLocation { get; }
        ReactiveCommand<Unit, Unit> Open { get; }
    }
}
