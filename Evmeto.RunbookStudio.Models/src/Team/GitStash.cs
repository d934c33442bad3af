using System;
using System.Collections.Generic;

using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A stash entry. Its canonical name "stash@{n}" carries its position, 0 being the newest, so
    /// the same name names another stash after one is added or dropped.
    /// </summary>
    public sealed class GitStash
    {
        /// <summary>
        /// Compares stashes by canonical name only.
        /// </summary>
        public static IEqualityComparer<GitStash> CanonicalNameComparer { get; } = new CanonicalNameEqualityComparer();

        public GitStash(GitRepository repository, string canonicalName, string message)
        {
            Repository = repository;
            CanonicalName = Ensure.String.IsNotNullOrEmpty(canonicalName, nameof(canonicalName));
            Message = message;
        }

        public GitRepository Repository { get; }

        public string CanonicalName { get; }

        /// <summary>
        /// Same as the canonical name, e.g. "stash@{0}".
        /// </summary>
        public string FriendlyName => CanonicalName;

        public string Message { get; }

        /// <summary>
        /// True when both have the same position and message.
        /// </summary>
        public bool IsEquivalentTo(GitStash other)
        {
            return other != null && CanonicalName == other.CanonicalName && Message == other.Message;
        }

        public override string ToString() => CanonicalName;

        private sealed class CanonicalNameEqualityComparer : IEqualityComparer<GitStash>
        {
            public bool Equals(GitStash x, GitStash y) => string.Equals(x?.CanonicalName, y?.CanonicalName, StringComparison.Ordinal);

            public int GetHashCode(GitStash obj) => obj?.CanonicalName?.GetHashCode() ?? 0;
        }
    }
}
