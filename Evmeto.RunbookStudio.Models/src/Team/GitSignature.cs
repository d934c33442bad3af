/*
 * Immutable author or committer identity made of a name, an email and a timestamp, compared as a
 * value. Name and email ignore case ordinally, and the timestamp must be the same instant. The
 * typed Equals holds the rule, the object overload and both operators route to it, and GetHashCode
 * mixes the same three parts so equal signatures hash alike.
 */
using System;

namespace Evmeto.RunbookStudio.Models.Team
{
    public sealed class GitSignature : IEquatable<GitSignature>
    {
        public GitSignature(string name, string email, DateTimeOffset when)
        {
            Name = name;
            Email = email;
            When = when;
        }


        public string Email { get; }

        public string Name { get; }

        public DateTimeOffset When { get; }

        public bool Equals(GitSignature other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Email, other.Email, StringComparison.OrdinalIgnoreCase))
            {
                // DateTimeOffset equality compares the UTC instant, so 10:00 +02:00 and 08:00
                // +00:00 count as equal.
                return When.Equals(other.When);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is GitSignature other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name or email contributes zero instead of reaching the comparer, and
                // unchecked lets the multiply by 397 wrap silently.
                int hashCode = (Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0);
                hashCode = (hashCode * 397) ^ (Email != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Email) : 0);
                hashCode = (hashCode * 397) ^ When.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(GitSignature left, GitSignature right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GitSignature left, GitSignature right)
        {
            return !Equals(left, right);
        }
    }
}
