namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Options for the result of applying a stash
    /// </summary>
    public enum GitApplyStashStatus
    {
        /// <summary>
        /// Stash applied without conflicts
        /// </summary>
        Applied,

        /// <summary>
        /// Unable to apply stashed changes due to conflicts
        /// </summary>
        Conflicts,

        /// <summary>
        /// Unable to find index for stashed changes
        /// </summary>
        NotFound,

        /// <summary>
        /// Unable to apply stashed changes, as the working directory contains unstaged changes
        /// </summary>
        UncommittedChanges
    }
}
