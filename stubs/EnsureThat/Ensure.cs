// Stand-in for the Ensure.That package (not served by any registry here): the guard entry points
// that this solution calls, written from their callers.
using EnsureThat.Enforcers;

namespace EnsureThat
{
    /// <summary>
    /// Entry point of the guards: Ensure.Any, Ensure.String and Ensure.That(value, name).
    /// </summary>
    public static class Ensure
    {
        public static AnyArg Any { get; } = new AnyArg();

        public static StringArg String { get; } = new StringArg();

        public static Param<T> That<T>(T value, string name = null)
        {
            return new Param<T>(name, value);
        }
    }
}
