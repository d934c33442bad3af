/*
 * Service-layer exception base that passes each constructor to RunbookStudioException, so code
 * that catches that type also catches service failures such as FileServiceException.
 */
using System;
using System.Runtime.Serialization;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Raised by a service when an operation on its resources fails.
    /// </summary>
    [Serializable]
    public class RunbookStudioServiceException : RunbookStudioException
    {
        public RunbookStudioServiceException(string message)
            : base(message)
        {
        }

        public RunbookStudioServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute requires.
        /// </summary>
        protected RunbookStudioServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
