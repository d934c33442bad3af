/*
 * One conflicted file, with its full and relative paths and whether it has been resolved.
 */
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IMergeConflictViewModel: IReactiveObject
    {
        string FullPath { get; }
        bool IsResolved { get; }
        string RelativePath { get; }
    }
}
