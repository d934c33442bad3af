namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A tenant named in a module licence.
    /// </summary>
    public sealed class LicensedTenant
    {
        /// <summary>
        /// Gets or sets the directory id of the tenant.
        /// </summary>
        public string Id { get; set; }
    }
}
