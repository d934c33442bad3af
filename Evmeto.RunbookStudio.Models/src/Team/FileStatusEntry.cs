/*
 * Immutable pairing of a file path with a git status value, compared as a value: the path compares
 * ordinally ignoring case, and the status must match exactly. The hash code uses the same
 * case-insensitive rule, so equal entries land in the same hash bucket.
 */
using System;

using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    public sealed class FileStatusEntry : IEquatable<FileStatusEntry>
    {
        public FileStatusEntry(string path, GitFileStatus status)
        {
            Path = path;
            Status = status;
        }

        /// <summary>
        /// Copies both values from another entry, and rejects a null source before reading it.
        /// </summary>
        public FileStatusEntry(FileStatusEntry other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));
            Path = other.Path;
            Status = other.Status;
        }


        public string Path { get; }

        public GitFileStatus Status { get; }

        public override string ToString()
        {
            return $"{Path} ({Status})";
        }

        public bool Equals(FileStatusEntry other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Entries "Docs/A.md" and "docs/a.md" with the same status are equal here, while a
            // different status makes them unequal.
            return string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase)
                   && Status == other.Status;
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || obj is FileStatusEntry other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (StringComparer.OrdinalIgnoreCase.GetHashCode(Path) * 397) ^ Status.GetHashCode();
        }

        public static bool operator ==(FileStatusEntry left, FileStatusEntry right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileStatusEntry left, FileStatusEntry right)
        {
            return !Equals(left, right);
        }
    }
}
