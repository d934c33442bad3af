/*
 * Exception raised for runbook data that cannot be read and for types that may not be
 * deserialized; it has the usual exception constructors.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class RunbookSerializationException : Exception
    {
        public RunbookSerializationException()
        {
        }

        public RunbookSerializationException(string message) : base(message)
        {
        }

        public RunbookSerializationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets the exception itself be rebuilt by a formatter, as its Serializable attribute
        /// requires.
        /// </summary>
        protected RunbookSerializationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
