using System;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Raised when an activity cannot be designed or finalized.
    /// </summary>
    [Serializable]
    public class DiscoveryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryException"/> class.
        /// </summary>
        public DiscoveryException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
