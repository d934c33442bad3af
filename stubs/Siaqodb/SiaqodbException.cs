// Stand-in for Siaqodb (not served by any registry here): its error type.
using System;

namespace Sqo
{
    /// <summary>
    /// Thrown when the store refuses an operation: an object that is not stored, a unique
    /// constraint broken, too many types, or a file that cannot be read or written.
    /// </summary>
    [Serializable]
    public sealed class SiaqodbException : Exception
    {
        public SiaqodbException(string message)
            : base(message)
        {
        }

        public SiaqodbException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
