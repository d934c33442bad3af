using System.Linq;

namespace Evmeto.IntegrationModule.Common.Extensions
{
    /// <summary>
    /// Checks on strings.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Tells whether the string holds any white-space character; a null string holds none.
        /// </summary>
        public static bool ContainsWhiteSpace(this string value)
        {
            return value != null && value.Any(char.IsWhiteSpace);
        }
    }
}
