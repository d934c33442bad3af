using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// Helpers for git names and ids shown to the user.
    /// </summary>
    public static class GitNameExtensions
    {
        /// <summary>
        /// Length of the abbreviated commit id.
        /// </summary>
        public const int ShortCommitIdLength = 7;

        /// <summary>
        /// Strips the remote from a remote branch's friendly name: "origin/feature/login" gives
        /// "feature/login". A name without "/" is returned unchanged.
        /// </summary>
        public static string ParseBranchName(this string remoteBranchName)
        {
            Ensure.Any.IsNotNull(remoteBranchName, nameof(remoteBranchName));
            var index = remoteBranchName.IndexOf('/');
            return index < 0 ? remoteBranchName : remoteBranchName.Substring(index + 1);
        }

        /// <summary>
        /// The first seven characters of a commit id; shorter ids are returned whole.
        /// </summary>
        public static string GetShortCommitId(this string commitId)
        {
            Ensure.Any.IsNotNull(commitId, nameof(commitId));
            return commitId.Length <= ShortCommitIdLength ? commitId : commitId.Substring(0, ShortCommitIdLength);
        }
    }
}
