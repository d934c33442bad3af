/*
 * Sealed, serializable RunbookStudioException subtype built the same way as ApplyStashException,
 * with constructors that forward straight to the base.
 */
using System;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.VersionControl
{
    [Serializable]
    public sealed class VersionControlException : RunbookStudioException
    {
        public VersionControlException()
        {
        }

        public VersionControlException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Hands both the message and the causing exception to the base constructor, keeping the
        /// underlying failure with this one.
        /// </summary>
        public VersionControlException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
