/*
 * Common serializable base class for the application's exceptions. Besides the three standard
 * constructors it keeps the protected SerializationInfo constructor, which lets deserialization
 * restore this class's message and inner exception through base(info, context).
 */
using System;
using System.Runtime.Serialization;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    [Serializable]
    public class RunbookStudioException: Exception
    {
        public RunbookStudioException()
        {
        }

        public RunbookStudioException(string message)
            : base(message)
        {
        }

        public RunbookStudioException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected RunbookStudioException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
