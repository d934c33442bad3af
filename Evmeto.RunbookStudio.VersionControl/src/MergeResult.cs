using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Outcome of a merge or pull: the resulting commit, or null when the branch was up to date
    /// or the merge stopped on conflicts.
    /// </summary>
    public sealed class MergeResult
    {
        public MergeResult(GitCommit commit, GitMergeStatus status)
        {
            Commit = commit;
            Status = status;
        }

        public GitCommit Commit { get; }

        public GitMergeStatus Status { get; }
    }
}
