using EnsureThat;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// What a module licence grants one subscription: its licence key.
    /// </summary>
    public sealed class Entitlement
    {
        private readonly ModuleLicense _license;

        /// <summary>
        /// Initializes a new instance of the <see cref="Entitlement"/> class.
        /// </summary>
        /// <param name="license">The module licence that grants it.</param>
        public Entitlement(ModuleLicense license)
        {
            _license = Ensure.Any.IsNotNull(license, nameof(license));
        }

        /// <summary>
        /// Returns the licence key, the signed licence text the module verifies itself.
        /// </summary>
        public override string ToString() => _license.LicenseKey;
    }
}
