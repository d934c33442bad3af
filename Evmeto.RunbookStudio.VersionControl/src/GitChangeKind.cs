using System.ComponentModel;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Options for a change to a git commit
    /// </summary>
    public enum GitChangeKind
    {
        /// <summary>
        /// New file added
        /// </summary>
        [Description("Added")]
        Added,

        /// <summary>
        /// Conflicted
        /// </summary>
        [Description("Conflicted")]
        Conflicted,

        /// <summary>
        /// File copied
        /// </summary>
        [Description("Copied")]
        Copied,

        /// <summary>
        /// File deleted
        /// </summary>
        [Description("Deleted")]
        Deleted,

        /// <summary>
        /// Ignored changes
        /// </summary>
        [Description("Ignored")]
        Ignored,

        /// <summary>
        /// Modified file
        /// </summary>
        [Description("Modified")]
        Modified,

        /// <summary>
        /// File name changed
        /// </summary>
        [Description("Renamed")]
        Renamed,

        /// <summary>
        /// File type has been changed
        /// </summary>
        [Description("Type Changed")]
        TypeChanged,

        /// <summary>
        /// File is unchanged
        /// </summary>
        [Description("Unmodified")]
        Unmodified,

        /// <summary>
        /// File is unreadable
        /// </summary>
        [Description("Unreadable")]
        Unreadable,

        /// <summary>
        /// File is new and not in the git index
        /// </summary>
        [Description("Untracked")]
        Untracked
    }
}
