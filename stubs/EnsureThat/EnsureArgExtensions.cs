// Stand-in for the Ensure.That package: the fluent form value.EnsureArg(name).IsNotNull().
namespace EnsureThat
{
    public static class EnsureArgExtensions
    {
        /// <summary>
        /// Wraps the value and its parameter name for chained guards.
        /// </summary>
        public static Param<T> EnsureArg<T>(this T value, string paramName = null)
        {
            return new Param<T>(paramName, value);
        }
    }
}
