using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Outcome of a cherry-pick: the new commit, or null when it stopped on conflicts.
    /// </summary>
    public sealed class GitCherryPickResult
    {
        public GitCherryPickResult(GitCommit commit, GitCherryPickStatus status)
        {
            Commit = commit;
            Status = status;
        }

        public GitCommit Commit { get; }

        public GitCherryPickStatus Status { get; }
    }
}
