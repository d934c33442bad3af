namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Options for merging two branches
    /// </summary>
    public enum GitMergeStatus
    {
        /// <summary>
        /// Source branch has conflicting changes
        /// </summary>
        Conflicts,

        /// <summary>
        /// History merged from source, history pointer moves to source
        /// </summary>
        FastForward,

        /// <summary>
        /// Merge has combined histories
        /// </summary>
        NonFastForward,

        /// <summary>
        /// Merge branch has nothing to merge
        /// </summary>
        UpToDate
    }
}
