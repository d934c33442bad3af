using EnsureThat;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Argument guards written on the argument itself, e.g.
    /// _service = service.EnsureNotNull(nameof(service)). Each returns the value, or throws
    /// ArgumentNullException naming the parameter.
    /// </summary>
    public static class GuardExtensions
    {
        public static T EnsureNotNull<T>(this T value, string paramName)
        {
            return Ensure.Any.IsNotNull(value, paramName);
        }

        public static T EnsureArgIsNotNull<T>(this T value, string paramName = null)
        {
            return Ensure.Any.IsNotNull(value, paramName);
        }

        public static T GuardNotNull<T>(this T value, string paramName)
        {
            return Ensure.Any.IsNotNull(value, paramName);
        }

        /// <summary>
        /// Also rejects an empty string.
        /// </summary>
        public static string EnsureNotNullOrEmpty(this string value, string paramName)
        {
            return Ensure.String.IsNotNullOrEmpty(value, paramName);
        }
    }
}
