using System;
using System.Collections.Generic;

using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A lightweight or annotated tag. The canonical name (e.g. "refs/tags/v1.0") identifies it.
    /// </summary>
    public sealed class GitTag
    {
        /// <summary>
        /// Compares tags by canonical name only.
        /// </summary>
        public static IEqualityComparer<GitTag> CanonicalNameComparer { get; } = new CanonicalNameEqualityComparer();

        /// <param name="annotation">Null for a lightweight tag.</param>
        public GitTag(GitRepository repository, string canonicalName, string friendlyName, string commitId, GitTagAnnotation annotation = null)
        {
            Repository = repository;
            CanonicalName = Ensure.String.IsNotNullOrEmpty(canonicalName, nameof(canonicalName));
            FriendlyName = Ensure.String.IsNotNullOrEmpty(friendlyName, nameof(friendlyName));
            CommitId = commitId;
            Annotation = annotation;
        }

        public GitRepository Repository { get; }

        public string CanonicalName { get; }

        public string FriendlyName { get; }

        /// <summary>
        /// Id of the tagged object.
        /// </summary>
        public string CommitId { get; }

        public GitTagAnnotation Annotation { get; }

        public bool IsAnnotated => Annotation != null;

        /// <summary>
        /// True when both have the same names, target and annotation.
        /// </summary>
        public bool IsEquivalentTo(GitTag other)
        {
            return other != null
                   && CanonicalName == other.CanonicalName
                   && FriendlyName == other.FriendlyName
                   && CommitId == other.CommitId
                   && Equals(Annotation, other.Annotation);
        }

        public override string ToString() => FriendlyName;

        private sealed class CanonicalNameEqualityComparer : IEqualityComparer<GitTag>
        {
            public bool Equals(GitTag x, GitTag y) => string.Equals(x?.CanonicalName, y?.CanonicalName, StringComparison.Ordinal);

            public int GetHashCode(GitTag obj) => obj?.CanonicalName?.GetHashCode() ?? 0;
        }
    }
}
