/*
 * A tree node for a file or directory, given by FullPath and IsDirectory, with commands to copy
 * its path, delete it or show it in its folder, plus Copy and Move.
 */
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IFileSystemInfoViewModel : ITreeNodeViewModel
    {
        ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }
        ReactiveCommand<Unit, Unit> Delete { get; }
        string FullPath { get; }
        bool IsDirectory { get; }
        ReactiveCommand<Unit, Unit> ShowInFolder { get; }

        void Copy(string destination);
        void Move(string destination);
    }
}
