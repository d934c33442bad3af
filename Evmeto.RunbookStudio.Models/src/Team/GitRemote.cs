using System;
using System.Collections.Generic;

using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A named remote of a repository. The name identifies it; the fetch and push URLs can be
    /// changed.
    /// </summary>
    public sealed class GitRemote
    {
        /// <summary>
        /// Compares remotes by name only.
        /// </summary>
        public static IEqualityComparer<GitRemote> Comparer { get; } = new NameEqualityComparer();

        public GitRemote(GitRepository repository, string name)
        {
            Repository = repository;
            Name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
        }

        public GitRepository Repository { get; }

        public string Name { get; }

        /// <summary>
        /// Fetch URL.
        /// </summary>
        public Uri Url { get; set; }

        public Uri PushUrl { get; set; }

        /// <summary>
        /// True when both have the same name and URLs.
        /// </summary>
        public bool IsEquivalentTo(GitRemote other)
        {
            return other != null && Name == other.Name && Url == other.Url && PushUrl == other.PushUrl;
        }

        public override string ToString() => Name;

        private sealed class NameEqualityComparer : IEqualityComparer<GitRemote>
        {
            public bool Equals(GitRemote x, GitRemote y) => string.Equals(x?.Name, y?.Name, StringComparison.Ordinal);

            public int GetHashCode(GitRemote obj) => obj?.Name?.GetHashCode() ?? 0;
        }
    }
}
