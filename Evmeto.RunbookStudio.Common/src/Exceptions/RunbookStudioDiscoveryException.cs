/*
 * Sealed RunbookStudioException subtype with no extra state. ExceptionFactory returns it when an
 * activity has no parameter set selected or names one that is not valid.
 */
using System;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    [Serializable]
    public sealed class RunbookStudioDiscoveryException : RunbookStudioException
    {
        public RunbookStudioDiscoveryException()
        {
        }

        public RunbookStudioDiscoveryException(string message)
            : base(message)
        {
        }

        public RunbookStudioDiscoveryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
