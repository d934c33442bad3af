using System;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.Cloud
{
    //This exception is thrown when an error happens in a call to an Azure API.

    public sealed class CloudOperationException : RunbookStudioException
    {
        /// <summary>
        /// Parameterless, message and message-plus-inner constructors follow the standard exception
        /// pattern; callers in this layer use the message-plus-inner form.
        /// </summary>
        public CloudOperationException()
        { }

        public CloudOperationException(string message)
            : base(message)
        { }

        public CloudOperationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
