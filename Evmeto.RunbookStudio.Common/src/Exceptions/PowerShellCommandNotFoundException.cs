/*
 * Sealed RunbookStudioException subtype with no extra state. ExceptionFactory uses it to report a
 * PowerShell module that could not be found, with the message passed through unchanged.
 */
using System;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    [Serializable]
    public sealed class PowerShellCommandNotFoundException : RunbookStudioException
    {
        public PowerShellCommandNotFoundException(string message)
            : base(message)
        {
        }

        public PowerShellCommandNotFoundException()
        {
        }

        public PowerShellCommandNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
