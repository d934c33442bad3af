using System;
using System.Collections.Generic;

using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A local or remote branch as read from the repository. The canonical name (e.g.
    /// "refs/heads/main") identifies it; <see cref="IsEquivalentTo"/> tells whether a fresh read
    /// differs in anything shown, such as its tip or tracking counts.
    /// </summary>
    public sealed class GitBranch
    {
        /// <summary>
        /// Compares branches by canonical name only.
        /// </summary>
        public static IEqualityComparer<GitBranch> Comparer { get; } = new CanonicalNameEqualityComparer();

        public GitBranch(GitRepository repository, string canonicalName, string friendlyName, string tip)
        {
            Repository = repository;
            CanonicalName = Ensure.String.IsNotNullOrEmpty(canonicalName, nameof(canonicalName));
            FriendlyName = Ensure.String.IsNotNullOrEmpty(friendlyName, nameof(friendlyName));
            Tip = tip;
        }

        public GitRepository Repository { get; }

        public string CanonicalName { get; }

        /// <summary>
        /// Short name, e.g. "main" or, for a remote branch, "origin/main".
        /// </summary>
        public string FriendlyName { get; }

        /// <summary>
        /// Id of the commit the branch points at.
        /// </summary>
        public string Tip { get; }

        public bool IsHead { get; set; }

        /// <summary>
        /// True for a detached HEAD, which is reported as a branch named "HEAD".
        /// </summary>
        public bool IsDetached { get; set; }

        public bool IsRemote { get; set; }

        public bool IsTracking { get; set; }

        public string RemoteName { get; set; }

        public string TrackedBranchFriendlyName { get; set; }

        public string TrackedBranchCanonicalName { get; set; }

        public string UpstreamBranchCanonicalName { get; set; }

        /// <summary>
        /// Commits on this branch that its tracked branch lacks; null without tracking details.
        /// </summary>
        public int? AheadBy { get; set; }

        /// <summary>
        /// Commits on the tracked branch that this branch lacks; null without tracking details.
        /// </summary>
        public int? BehindBy { get; set; }

        /// <summary>
        /// True when both describe the same branch in the same state: names, tip, head and
        /// tracking details all match.
        /// </summary>
        public bool IsEquivalentTo(GitBranch other)
        {
            return other != null
                   && CanonicalName == other.CanonicalName
                   && FriendlyName == other.FriendlyName
                   && Tip == other.Tip
                   && IsHead == other.IsHead
                   && IsDetached == other.IsDetached
                   && IsRemote == other.IsRemote
                   && IsTracking == other.IsTracking
                   && RemoteName == other.RemoteName
                   && TrackedBranchFriendlyName == other.TrackedBranchFriendlyName
                   && TrackedBranchCanonicalName == other.TrackedBranchCanonicalName
                   && UpstreamBranchCanonicalName == other.UpstreamBranchCanonicalName
                   && AheadBy == other.AheadBy
                   && BehindBy == other.BehindBy;
        }

        public override string ToString() => FriendlyName;

        private sealed class CanonicalNameEqualityComparer : IEqualityComparer<GitBranch>
        {
            public bool Equals(GitBranch x, GitBranch y) => string.Equals(x?.CanonicalName, y?.CanonicalName, StringComparison.Ordinal);

            public int GetHashCode(GitBranch obj) => obj?.CanonicalName?.GetHashCode() ?? 0;
        }
    }
}
