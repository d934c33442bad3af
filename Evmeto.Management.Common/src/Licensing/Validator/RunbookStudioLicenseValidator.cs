using System;
using System.IO;
using System.Linq;
using EnsureThat;
using Evmeto.Management.Common.Exception;
using Evmeto.Management.Common.Helper;
using Evmeto.Management.Common.Licensing.Model;

namespace Evmeto.Management.Common.Licensing.Validator
{
    /// <summary>
    /// Finds the Runbook Studio licence in a folder: a *.kasl file, signed by the licensing service, for
    /// Runbook Studio, bound to this device (the hardware id, or for a server licence the system id;
    /// a site licence is bound to none) and not expired.
    /// </summary>
    public sealed class RunbookStudioLicenseValidator
    {
        /// <summary>The product name a Runbook Studio licence carries.</summary>
        public const string ProductName = "RunbookStudio";

        /// <summary>The search pattern of Runbook Studio licence files.</summary>
        public const string FilePattern = "*.kasl";

        private readonly string _folder;

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookStudioLicenseValidator"/> class.
        /// </summary>
        /// <param name="folder">The folder that holds the licence files.</param>
        public RunbookStudioLicenseValidator(string folder)
        {
            _folder = Ensure.String.IsNotNullOrEmpty(folder, nameof(folder));
        }

        /// <summary>
        /// Returns the first valid licence of the folder.
        /// </summary>
        /// <exception cref="FileNotFoundException">The folder holds no licence file.</exception>
        /// <exception cref="LicensingException">No licence file is valid; an expired licence gives the code LicenseExpired.</exception>
        public RunbookStudioLicense Validate()
        {
            var files = Directory.Exists(_folder)
                ? Directory.GetFiles(_folder, FilePattern).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList()
                : null;
            if (files == null || files.Count == 0)
            {
                throw new FileNotFoundException($"No Runbook Studio license file was found in '{_folder}'.");
            }

            LicensingException error = null;
            foreach (var file in files)
            {
                try
                {
                    return Validate(SignedLicenseFile.Read(file));
                }
                catch (LicensingException e)
                {
                    // An expired licence is the more useful report when no other licence is valid.
                    if (error?.ErrorCode != LicensingException.LicenseExpired)
                    {
                        error = e;
                    }
                }
            }

            throw error;
        }

        private static RunbookStudioLicense Validate(SignedLicenseFile file)
        {
            var element = file.License;
            var name = Path.GetFileName(file.Path);
            if (!string.Equals(element.GetString("Product"), ProductName, StringComparison.Ordinal))
            {
                throw new LicensingException(LicensingException.LicenseNotApplicable, $"The license file '{name}' is not a Runbook Studio license.");
            }

            var license = new RunbookStudioLicense
            {
                Type = element.GetEnum<RunbookStudioLicenseType>("Type"),
                Device = element.GetString("Device"),
                ExpiryDate = element.GetDate("ExpiryDate"),
                EvaluationPeriodExpiryDate = element.GetDate("EvaluationPeriodExpiryDate")
            };

            if (!IsBoundToThisDevice(license))
            {
                throw new LicensingException(LicensingException.LicenseNotApplicable, $"The license file '{name}' is for another device.");
            }

            var expiry = license.Type == RunbookStudioLicenseType.Eval && license.EvaluationPeriodExpiryDate < license.ExpiryDate
                ? license.EvaluationPeriodExpiryDate
                : license.ExpiryDate;
            if (expiry < DateTime.Today)
            {
                throw new LicensingException(LicensingException.LicenseExpired, $"The license expired on {expiry:D}.");
            }

            return license;
        }

        private static bool IsBoundToThisDevice(RunbookStudioLicense license)
        {
            switch (license.Type)
            {
                case RunbookStudioLicenseType.Site:
                    return true;
                case RunbookStudioLicenseType.Starter:
                case RunbookStudioLicenseType.ServerStandard:
                case RunbookStudioLicenseType.ServerEnterprise:
                    var systemId = SystemIdentity.GetSystemId();
                    return systemId != null && string.Equals(license.Device, systemId, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.Equals(license.Device, HidGenerator.CreateHidTextBlock(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
