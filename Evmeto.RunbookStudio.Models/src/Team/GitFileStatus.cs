namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// The state of one file in the working directory and index. A file carries one value: staged
    /// (index) states take priority over working-directory states when both apply.
    /// </summary>
    public enum GitFileStatus
    {
        /// <summary>Unchanged since the last commit.</summary>
        Unaltered,

        /// <summary>Neither in the working directory nor in the index.</summary>
        Nonexistent,

        /// <summary>New file, staged.</summary>
        NewInIndex,

        /// <summary>Modified file, staged.</summary>
        ModifiedInIndex,

        /// <summary>Deletion staged.</summary>
        DeletedFromIndex,

        /// <summary>Rename staged.</summary>
        RenamedInIndex,

        /// <summary>Type change staged.</summary>
        TypeChangeInIndex,

        /// <summary>New file that is not in the index.</summary>
        Untracked,

        /// <summary>Modified in the working directory, not staged.</summary>
        ModifiedInWorkdir,

        /// <summary>Deleted from the working directory, not staged.</summary>
        DeletedFromWorkdir,

        /// <summary>Type changed in the working directory, not staged.</summary>
        TypeChangeInWorkdir,

        /// <summary>Renamed in the working directory, not staged.</summary>
        RenamedInWorkdir,

        /// <summary>The file could not be read.</summary>
        Unreadable,

        /// <summary>Matched by an ignore rule.</summary>
        Ignored,

        /// <summary>Left with conflicts by a merge.</summary>
        Conflicted
    }
}
