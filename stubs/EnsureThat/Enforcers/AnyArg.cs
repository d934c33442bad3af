// Stand-in for the Ensure.That package: guards on values of any type.
using System;

namespace EnsureThat.Enforcers
{
    /// <summary>
    /// Guards on values of any type. Callers add their own guards as extension methods.
    /// </summary>
    public sealed class AnyArg
    {
        /// <summary>
        /// Returns the value, or throws ArgumentNullException naming the parameter when it is null.
        /// </summary>
        public T IsNotNull<T>(T value, string paramName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName, "Value can not be null.");
            }

            return value;
        }
    }
}
