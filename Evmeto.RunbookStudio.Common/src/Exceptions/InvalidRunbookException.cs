/*
 * Sealed RunbookStudioException subtype with no extra state. ExceptionFactory creates it when a
 * runbook file cannot be found or when required integration modules are missing.
 */
using System;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    [Serializable]
    public sealed class InvalidRunbookException : RunbookStudioException
    {
        public InvalidRunbookException()
        {
        }

        public InvalidRunbookException(string message)
            : base(message)
        {
        }

        public InvalidRunbookException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
