/*
 * Sealed RunbookStudioException subtype with no extra state.
 * ExceptionFactory.ConnectionNotFoundException returns it with a message naming the missing
 * connection by id or by name.
 */
using System;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    [Serializable]
    public sealed class SmartConnectionNotFoundException : RunbookStudioException
    {
        public SmartConnectionNotFoundException(string message)
            : base(message)
        {
        }

        public SmartConnectionNotFoundException()
        {
        }

        public SmartConnectionNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
