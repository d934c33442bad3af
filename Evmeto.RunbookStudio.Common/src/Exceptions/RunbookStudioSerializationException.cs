/*
 * Sealed RunbookStudioException subtype with no state of its own. Its three constructors forward
 * an optional message and inner exception unchanged to the base class.
 */
using System;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    [Serializable]
    public sealed class RunbookStudioSerializationException : RunbookStudioException
    {
        public RunbookStudioSerializationException()
        {
        }

        public RunbookStudioSerializationException(string message)
            : base(message)
        {
        }

        public RunbookStudioSerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
