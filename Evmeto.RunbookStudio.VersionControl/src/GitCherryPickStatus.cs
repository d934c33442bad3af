namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Options for cherry picking a commit
    /// </summary>
    public enum GitCherryPickStatus
    {
        /// <summary>
        /// Picked successfully, changes ready to commit the changes
        /// </summary>
        CherryPicked,

        /// <summary>
        /// Conflicts need to be resolved
        /// </summary>
        Conflicts
    }
}
