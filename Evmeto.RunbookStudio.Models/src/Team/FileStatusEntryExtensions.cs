using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// Classifies a file status entry for the changes pane: staged, unstaged, tracked, present on
    /// disk. A conflicted file is neither staged nor unstaged.
    /// </summary>
    public static class FileStatusEntryExtensions
    {
        /// <summary>
        /// True for the index states: the change goes into the next commit.
        /// </summary>
        public static bool IsStaged(this FileStatusEntry source)
        {
            switch (Ensure.Any.IsNotNull(source, nameof(source)).Status)
            {
                case GitFileStatus.NewInIndex:
                case GitFileStatus.ModifiedInIndex:
                case GitFileStatus.DeletedFromIndex:
                case GitFileStatus.RenamedInIndex:
                case GitFileStatus.TypeChangeInIndex:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for the working-directory states, untracked files included.
        /// </summary>
        public static bool IsUnstaged(this FileStatusEntry source)
        {
            switch (Ensure.Any.IsNotNull(source, nameof(source)).Status)
            {
                case GitFileStatus.Untracked:
                case GitFileStatus.ModifiedInWorkdir:
                case GitFileStatus.DeletedFromWorkdir:
                case GitFileStatus.RenamedInWorkdir:
                case GitFileStatus.TypeChangeInWorkdir:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when git knows the file (it is in HEAD or the index), so its changes can be
        /// discarded.
        /// </summary>
        public static bool IsTracked(this FileStatusEntry source)
        {
            var status = Ensure.Any.IsNotNull(source, nameof(source)).Status;
            return status != GitFileStatus.Untracked
                   && status != GitFileStatus.Ignored
                   && status != GitFileStatus.Nonexistent;
        }

        /// <summary>
        /// True unless the status says the file is gone from the working directory.
        /// </summary>
        public static bool FileExists(this FileStatusEntry source)
        {
            var status = Ensure.Any.IsNotNull(source, nameof(source)).Status;
            return status != GitFileStatus.DeletedFromIndex
                   && status != GitFileStatus.DeletedFromWorkdir
                   && status != GitFileStatus.Nonexistent;
        }
    }
}
