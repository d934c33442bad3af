using System;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitRepositoryViewModel
    {
        /// <summary>
        /// True if the repository is pinned, in which case it won't be removed
        /// when the limit is exceeded
        /// </summary>
        bool IsPinned { get; set; }

        /// <summary>
        /// Name of the repository, not including the organization
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Date & time that the repository was last opened
        /// </summary>
        DateTimeOffset? LastOpened { get; }

        /// <summary>
        /// Path of the repository
        /// </summary>
        string Path { get; }

        /// <summary>
        /// RemoveUnpinned clears the repositories that are not pinned, and Remove drops this one.
        /// </summary>
        ReactiveCommand<Unit, Unit> Open { get; }
        ReactiveCommand<Unit, Unit> RemoveUnpinned { get; }
        ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }
        ReactiveCommand<Unit, Unit> OpenFileLocation { get; }
        /// <summary>
        /// Pin and Unpin toggle IsPinned, which decides whether the repository survives when the
        /// list grows past its limit.
        /// </summary>
        ReactiveCommand<Unit, Unit> Pin { get; }
        ReactiveCommand<Unit, Unit> Remove { get; }
        ReactiveCommand<Unit, Unit> Unpin { get; }
    }
}
