using System;

using EnsureThat;

using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A local repository in the recent-repository list, stored in the object database. A
    /// repository is identified by its folder: two instances with the same path (ignoring case)
    /// are equal.
    /// </summary>
    public sealed class GitRepository : IEquatable<GitRepository>
    {
        public GitRepository()
        {
        }

        public GitRepository(string name, string path)
        {
            Name = name;
            Path = Ensure.String.IsNotNullOrEmpty(path, nameof(path));
        }

        public int OID { get; set; }

        /// <summary>
        /// Display name, by default the folder's name.
        /// </summary>
        [Text]
        public string Name { get; set; }

        /// <summary>
        /// Full path of the working directory.
        /// </summary>
        [Text]
        public string Path { get; set; }

        /// <summary>
        /// Pinned repositories stay in the list and are sorted first.
        /// </summary>
        public bool IsPinned { get; set; }

        public DateTimeOffset? LastOpened { get; set; }

        public bool Equals(GitRepository other)
        {
            if (other is null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => obj is GitRepository other && Equals(other);

        public override int GetHashCode() => Path == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Path);

        public static bool operator ==(GitRepository left, GitRepository right) => Equals(left, right);

        public static bool operator !=(GitRepository left, GitRepository right) => !Equals(left, right);

        public override string ToString() => Name;
    }
}
