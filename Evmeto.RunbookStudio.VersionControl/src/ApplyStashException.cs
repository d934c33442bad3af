/*
 * Sealed, serializable RunbookStudioException subtype whose three constructors pass their
 * arguments unchanged to the matching base constructors.
 */
using System;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.VersionControl
{
    [Serializable]
    public sealed class ApplyStashException : RunbookStudioException
    {
        /// <summary>
        /// Calls the parameterless base constructor implicitly, so no message is set here.
        /// </summary>
        public ApplyStashException()
        {
        }

        public ApplyStashException(string message)
            : base(message)
        {
        }

        public ApplyStashException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
