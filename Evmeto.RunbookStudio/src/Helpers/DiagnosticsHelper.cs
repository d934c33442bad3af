/*
 * Builds a plain-text diagnostics report: a header with the machine's host name, the installed
 * .NET Framework release and the product version, followed by a list of installed modules and the
 * license state. GetDiagnostics writes every section through a StringWriter into one StringBuilder
 * and returns the text, and GetDiagnosticsAsync runs the same work on the thread pool. Module and
 * license data come from the two services passed to the constructor. The machine details are read
 * from the network stack, the registry and the executing assembly's file.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Microsoft.Win32;

namespace Evmeto.RunbookStudio.Helpers
{
    public sealed class DiagnosticsHelper
    {
        private readonly IDiscoveryService _discoveryService;
        private readonly ILicenseService _licenseService;

        public async Task<string> GetDiagnosticsAsync()
        {
            // Runs the synchronous builder on a pool thread, so the registry and network lookups
            // do not block the caller's thread.
            return await Task.Run(() => GetDiagnostics());
        }

        /// <summary>
        /// Both services are required; Ensure throws on null and otherwise returns the value, so it
        /// is checked and stored in one step.
        /// </summary>
        public DiagnosticsHelper(IDiscoveryService discoveryService, ILicenseService licenseService)
        {
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
        }

        public string GetDiagnostics()
        {
            var diagnosticsBuilder = new StringBuilder();
            // Disposing the writer at the end of the using block leaves the builder intact, so its
            // text is read afterwards.
            using (var writer = new StringWriter(diagnosticsBuilder))
            {
                writer.WriteLine("EVMETO RUNBOOK STUDIO - DIAGNOSTICS");
                writer.WriteLine("======================================================================");

                writer.Write("Machine Name: ");
                writer.WriteLine(GetFullyQualifiedDomainName());

                writer.Write(".NET Framework Version: ");
                writer.WriteLine(GetDotNetFrameworkVersion());

                writer.Write("Runbook Studio Version: ");
                writer.WriteLine(GetProductVersion());

                writer.WriteLine();

                writer.WriteLine("INSTALLED SMART MODULES");
                writer.WriteLine("----------------------------------------------------------------------");
                WriteModuleInformation(writer);

                writer.WriteLine();
                writer.WriteLine("LICENSE INFORMATION");
                writer.WriteLine("----------------------------------------------------------------------");
                WriteLicenseInformation(writer);
            }

            return diagnosticsBuilder.ToString();
        }

        /// <summary>
        /// Joins host and domain with a dot when a domain is set, so host H in domain D gives H.D;
        /// with a blank domain only the host name is returned, and if the query throws
        /// NetworkInformationException the OS machine name is used.
        /// </summary>
        private static string GetFullyQualifiedDomainName()
        {
            try
            {
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                return string.IsNullOrWhiteSpace(properties.DomainName)
                           ? properties.HostName
                           : $"{properties.HostName}.{properties.DomainName}";
            }
            catch (NetworkInformationException)
            {
                return Environment.MachineName;
            }
        }

        /// <summary>
        /// Reads the product version from the file version resource of the assembly this code runs
        /// in, found through its path on disk.
        /// </summary>
        private static string GetProductVersion()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(currentAssembly.Location);
            return fileVersionInfo.ProductVersion;
        }

        /// <summary>
        /// Maps the Release value under the v4 Full setup key, read through the 32-bit registry
        /// view, to a version label.
        /// </summary>
        private static string GetDotNetFrameworkVersion()
        {
            //Checking the version using >= will enable forward compatibility.
            string CheckFor45PlusVersion(int releaseKey)
            {
                // Thresholds are checked from highest to lowest, so the first one the value
                // reaches names the newest matching release, and any higher value still gets the
                // top label.
                if (releaseKey >= 528040)
                    return "4.8 or later";
                if (releaseKey >= 461808)
                    return "4.7.2";
                if (releaseKey >= 461308)
                    return "4.7.1";
                if (releaseKey >= 460798)
                    return "4.7";
                if (releaseKey >= 394802)
                    return "4.6.2";
                if (releaseKey >= 394254)
                    return "4.6.1";
                if (releaseKey >= 393295)
                    return "4.6";
                if (releaseKey >= 379893)
                    return "4.5.2";
                if (releaseKey >= 378675)
                    return "4.5.1";
                if (releaseKey >= 378389)
                    return "4.5";
                return "No 4.5 or later version detected";
            }

            // Opens the registry key for the .NET Framework entry.
            using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                // A missing key or a missing Release value yields a not-detected message instead
                // of a version label.
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    return CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                }
                else
                {
                    return ".NET Framework Version 4.5 or later is not detected.";
                }
            }
        }

        private void WriteModuleInformation(TextWriter writer)
        {
            // Lists only modules whose DiscoveryType is set, one per line in the form Name
            // (Version).
            var allInstalledModules = _discoveryService.Modules.ListModules(x => x.DiscoveryType != null);
            foreach (var module in allInstalledModules)
            {
                writer.Write(module.Name);
                writer.Write(" (");
                writer.Write(module.Version);
                writer.WriteLine(")");
            }
        }

        /// <summary>
        /// Writes the application license first; module licenses are written only when an
        /// application license exists.
        /// </summary>
        private void WriteLicenseInformation(TextWriter writer)
        {
            writer.WriteLine("Runbook Studio");
            var mainLicense = _licenseService.AppLicenseStatus;
            if (mainLicense == null)
            {
                writer.WriteLine("License Type: None");
            }
            else
            {
                writer.Write("License Type: ");
                writer.WriteLine(mainLicense.LicenseType);

                // Today is midnight of the current date, so an expiration at exactly that midnight
                // already reads Expired.
                writer.Write(DateTime.Today < mainLicense.ExpirationDate ? "Expires: " : "Expired: ");
                // Long date pattern with the invariant culture, so the output does not change with
                // the user's locale.
                writer.WriteLine(mainLicense.ExpirationDate.ToString("D", CultureInfo.InvariantCulture));

                writer.WriteLine();

                foreach (var license in _licenseService.SmartModuleLicenses.Items)
                {
                    writer.WriteLine(license.ModuleName);

                    writer.Write("License Type: ");
                    writer.WriteLine(license.LicenseType);

                    // ExpiryTime is nullable: with no value the lifted comparison is false, so the
                    // line reads Expired and the date line below writes only a line break.
                    writer.Write((DateTimeOffset)DateTime.Today < license.ExpiryTime ? "Expires: " : "Expired: ");
                    writer.WriteLine(license.ExpiryTime?.ToString("D", CultureInfo.InvariantCulture));

                    writer.WriteLine();
                }
            }
        }
    }
}
