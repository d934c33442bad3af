/*
 * Sealed RunbookStudioException subtype with no state of its own. Its three constructors pass an
 * optional message and inner exception straight to the base class, so callers can catch it on its
 * own.
 */
using System;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    [Serializable]
    public sealed class CloudDisconnectedException : RunbookStudioException
    {
        public CloudDisconnectedException()
        {
        }

        public CloudDisconnectedException(string message)
            : base(message)
        {
        }

        public CloudDisconnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
