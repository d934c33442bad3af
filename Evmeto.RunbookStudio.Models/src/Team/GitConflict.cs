namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// The three versions of a file left conflicted by a merge. A side is null when the file does
    /// not exist there, e.g. Ours is null when it was deleted on our branch.
    /// </summary>
    public sealed class GitConflict
    {
        public GitConflict(GitIndexEntry ancestor, GitIndexEntry ours, GitIndexEntry theirs)
        {
            Ancestor = ancestor;
            Ours = ours;
            Theirs = theirs;
        }

        /// <summary>
        /// The common ancestor's version.
        /// </summary>
        public GitIndexEntry Ancestor { get; }

        public GitIndexEntry Ours { get; }

        public GitIndexEntry Theirs { get; }
    }
}
