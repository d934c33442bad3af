// Stand-in for the Ensure.That package: the static EnsureArg guards.
using System;

namespace EnsureThat
{
    public static class EnsureArg
    {
        public static T IsNotNull<T>(T value, string paramName = null)
        {
            return Ensure.Any.IsNotNull(value, paramName);
        }

        public static string IsNotNullOrEmpty(string value, string paramName = null)
        {
            return Ensure.String.IsNotNullOrEmpty(value, paramName);
        }

        /// <summary>
        /// Throws ArgumentException unless the value's type is exactly the expected type.
        /// </summary>
        public static object IsOfType(object value, Type expectedType, string paramName = null)
        {
            Ensure.Any.IsNotNull(value, paramName);
            if (value.GetType() != expectedType)
            {
                throw new ArgumentException($"Expected type '{expectedType}' but got '{value.GetType()}'.", paramName);
            }

            return value;
        }
    }
}
