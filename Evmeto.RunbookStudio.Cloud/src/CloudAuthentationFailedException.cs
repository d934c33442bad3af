/*
 * Declares a sealed exception derived from RunbookStudioException, whose three constructors
 * forward nothing, a message, or a message and cause to the base.
 */
using System;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.Cloud
{
    public sealed class CloudAuthentationFailedException : RunbookStudioException
    {
        public CloudAuthentationFailedException()
        {
        }

        public CloudAuthentationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passes the causing exception to the base constructor along with the message.
        /// </summary>
        public CloudAuthentationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
