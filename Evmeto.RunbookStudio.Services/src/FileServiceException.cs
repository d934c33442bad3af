using System;
using System.Runtime.Serialization;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Raised by the file service when a file or folder operation fails.
    /// </summary>
    [Serializable]
    public class FileServiceException : RunbookStudioServiceException
    {
        public FileServiceException(string message)
            : base(message)
        {
        }

        public FileServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The runtime uses this constructor to rebuild the exception when it is deserialized.
        /// </summary>
        protected FileServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
