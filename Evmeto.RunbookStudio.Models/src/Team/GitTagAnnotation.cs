/*
 * Immutable tag annotation holding a signature and a message, compared as a value; the operators
 * and the object overload defer to the typed Equals.
 */
using System;

namespace Evmeto.RunbookStudio.Models.Team
{
    public sealed class GitTagAnnotation : IEquatable<GitTagAnnotation>
    {
        public GitTagAnnotation(GitSignature signature, string message)
        {
            Signature = signature;
            Message = message;
        }

        public GitSignature Signature { get; }

        public string Message { get; }

        public bool Equals(GitTagAnnotation other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Static Equals tolerates a null signature on either side and otherwise uses
            // GitSignature's case-insensitive comparison, while == on the message is ordinal and
            // case-sensitive.
            return Equals(Signature, other.Signature) && Message == other.Message;
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || obj is GitTagAnnotation other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null parts hash as zero, and the message uses its ordinal hash, matching the
                // case-sensitive comparison above.
                return ((Signature != null ? Signature.GetHashCode() : 0) * 397) ^ (Message != null ? Message.GetHashCode() : 0);
            }
        }

        public static bool operator ==(GitTagAnnotation left, GitTagAnnotation right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GitTagAnnotation left, GitTagAnnotation right)
        {
            return !Equals(left, right);
        }
    }
}
