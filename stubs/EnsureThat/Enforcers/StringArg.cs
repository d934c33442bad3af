// Stand-in for the Ensure.That package: guards on strings.
using System;

namespace EnsureThat.Enforcers
{
    /// <summary>
    /// Guards on strings. Each returns the checked value (IsGuid returns the parsed Guid).
    /// </summary>
    public sealed class StringArg
    {
        public string IsNotNull(string value, string paramName = null)
        {
            return Ensure.Any.IsNotNull(value, paramName);
        }

        /// <summary>
        /// Null passes; only the empty string is refused.
        /// </summary>
        public string IsNotEmpty(string value, string paramName = null)
        {
            if (value != null && value.Length == 0)
            {
                throw new ArgumentException("Empty string is not allowed.", paramName);
            }

            return value;
        }

        public string IsNotNullOrEmpty(string value, string paramName = null)
        {
            return IsNotEmpty(IsNotNull(value, paramName), paramName);
        }

        /// <summary>
        /// Null passes; an empty or white-space string is refused.
        /// </summary>
        public string IsNotEmptyOrWhiteSpace(string value, string paramName = null)
        {
            if (value != null && string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Empty or white-space string is not allowed.", paramName);
            }

            return value;
        }

        public string IsNotNullOrWhiteSpace(string value, string paramName = null)
        {
            return IsNotEmptyOrWhiteSpace(IsNotNull(value, paramName), paramName);
        }

        public Guid IsGuid(string value, string paramName = null)
        {
            if (!Guid.TryParse(value, out Guid guid))
            {
                throw new ArgumentException($"Value '{value}' is not a Guid.", paramName);
            }

            return guid;
        }
    }
}
