using System.Collections.Generic;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The subscriptions a module licence is granted for.
    /// </summary>
    public sealed class SubscriptionList
    {
        /// <summary>
        /// Gets the subscriptions.
        /// </summary>
        public List<LicensedSubscription> Subscriptions { get; } = new List<LicensedSubscription>();
    }
}
