using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EnsureThat;
using Evmeto.Management.Common.Exception;
using Evmeto.Management.Common.Licensing.Model;

namespace Evmeto.Management.Common.Licensing.Validator
{
    /// <summary>
    /// Reads the integration module licences of a folder (*.kaml files signed by the licensing service) and
    /// finds the one that entitles a subscription to a module.
    /// </summary>
    public sealed class ModuleLicenseValidator
    {
        /// <summary>The product name a module licence carries.</summary>
        public const string ProductName = "IntegrationModule";

        /// <summary>The search pattern of module licence files.</summary>
        public const string FilePattern = "*.kaml";

        private readonly string _folder;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLicenseValidator"/> class.
        /// </summary>
        /// <param name="folder">The folder that holds the licence files.</param>
        public ModuleLicenseValidator(string folder)
        {
            _folder = Ensure.String.IsNotNullOrEmpty(folder, nameof(folder));
        }

        /// <summary>
        /// Reads every module licence of the folder; a missing folder holds none.
        /// </summary>
        /// <exception cref="LicensingException">A file is no licence, fails verification or is not a module licence.</exception>
        public IEnumerable<ModuleLicense> GetModules()
        {
            if (!Directory.Exists(_folder))
            {
                return Enumerable.Empty<ModuleLicense>();
            }

            return Directory.GetFiles(_folder, FilePattern)
                            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                            .Select(x => Read(SignedLicenseFile.Read(x)))
                            .ToList();
        }

        /// <summary>
        /// Finds the entitlement of a subscription to a module.
        /// </summary>
        /// <param name="moduleId">The module id.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="tenantId">The tenant id of the subscription.</param>
        /// <returns>The entitlement, or null when no licence names the module.</returns>
        /// <exception cref="LicensingException">Only expired or inapplicable licences name the module, or a file is invalid.</exception>
        public Entitlement Validate(string moduleId, string subscriptionId, string tenantId)
        {
            Ensure.String.IsNotNullOrEmpty(moduleId, nameof(moduleId));

            var licenses = GetModules().Where(x => string.Equals(x.Id, moduleId, StringComparison.OrdinalIgnoreCase)).ToList();
            if (!licenses.Any())
            {
                return null;
            }

            var current = licenses.Where(x => !(x.ExpiryDate < DateTime.Today)).ToList();
            if (!current.Any())
            {
                throw new LicensingException(LicensingException.LicenseExpired, $"The license of module {moduleId} has expired.");
            }

            var license = current.FirstOrDefault(x => Grants(x, subscriptionId, tenantId));
            if (license == null)
            {
                throw new LicensingException(LicensingException.LicenseNotApplicable, $"No license of module {moduleId} covers subscription {subscriptionId}.");
            }

            return new Entitlement(license);
        }

        private static bool Grants(ModuleLicense license, string subscriptionId, string tenantId)
        {
            switch (license.Type)
            {
                case ModuleLicenseType.Evaluation:
                    return true;
                case ModuleLicenseType.Tenant:
                    return license.TenantList.Tenants.Any(x => string.Equals(x.Id, tenantId, StringComparison.OrdinalIgnoreCase));
                default:
                    return license.SubscriptionList.Subscriptions.Any(x => string.Equals(x.Id, subscriptionId, StringComparison.OrdinalIgnoreCase));
            }
        }

        private static ModuleLicense Read(SignedLicenseFile file)
        {
            var element = file.License;
            if (!string.Equals(element.GetString("Product"), ProductName, StringComparison.Ordinal))
            {
                throw new LicensingException(LicensingException.LicenseNotApplicable, $"The license file '{Path.GetFileName(file.Path)}' is not an integration module license.");
            }

            var license = new ModuleLicense
            {
                Id = element.GetString("Id"),
                Name = element.GetString("Name"),
                Type = element.GetEnum<ModuleLicenseType>("Type"),
                ExpiryDate = element.GetDate("ExpiryDate"),
                LicenseKey = file.LicenseKey
            };

            license.TenantList.Tenants.AddRange(
                element.Elements("Tenants").Elements("Tenant").Select(x => new LicensedTenant { Id = x.GetString("Id") }));
            license.SubscriptionList.Subscriptions.AddRange(
                element.Elements("Subscriptions").Elements("Subscription").Select(x => new LicensedSubscription { Id = x.GetString("Id") }));

            return license;
        }
    }
}
