using System;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.Database
{
    /// <summary>
    /// Thrown when the object database refuses or fails an operation, so callers can catch
    /// database failures apart from other RunbookStudioException errors.
    /// </summary>
    [Serializable]
    public sealed class RunbookStudioDatabaseException : RunbookStudioException
    {
        public RunbookStudioDatabaseException(string message)
            : base(message)
        {
        }

        public RunbookStudioDatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
