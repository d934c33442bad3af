using System.Collections.Generic;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The tenants a module licence is granted for.
    /// </summary>
    public sealed class TenantList
    {
        /// <summary>
        /// Gets the tenants.
        /// </summary>
        public List<LicensedTenant> Tenants { get; } = new List<LicensedTenant>();
    }
}
