using System;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// An integration module licence, read from a verified licence file.
    /// </summary>
    public sealed class ModuleLicense
    {
        /// <summary>
        /// Gets or sets the module id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the module name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the licence type.
        /// </summary>
        public ModuleLicenseType Type { get; set; }

        /// <summary>
        /// Gets or sets the expiry date; null when the licence does not expire.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }

        /// <summary>
        /// Gets the tenants the licence is granted for.
        /// </summary>
        public TenantList TenantList { get; } = new TenantList();

        /// <summary>
        /// Gets the subscriptions the licence is granted for.
        /// </summary>
        public SubscriptionList SubscriptionList { get; } = new SubscriptionList();

        /// <summary>
        /// Gets or sets the signed licence text the module is given as its licence key.
        /// </summary>
        public string LicenseKey { get; set; }
    }
}
