namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A subscription named in a module licence.
    /// </summary>
    public sealed class LicensedSubscription
    {
        /// <summary>
        /// Gets or sets the id of the subscription.
        /// </summary>
        public string Id { get; set; }
    }
}
