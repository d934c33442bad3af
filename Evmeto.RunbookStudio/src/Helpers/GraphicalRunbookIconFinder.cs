/*
 * Maps an activity view model to a 32-pixel icon URI for a graphical runbook. GetIconUrl picks a
 * path by the activity's interface type: code activities by runbook type, runbook activities to
 * one fixed image, and command and smart activities by module name. Module lookups try a built-in
 * table or the module's company name, then a PNG named after the module beside its file, then a
 * generic fallback. Results are cached per module name in one dictionary shared by the smart and
 * command paths, so the first lookup for a name fixes its icon for this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EnsureThat;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// The icon cache lives on the instance, so icons are remembered only as long as one finder is
    /// kept.
    /// </summary>
    internal class GraphicalRunbookIconFinder
    {
        private readonly IDiscoveryService                _discoveryService;
        private readonly IFileService                     _fileService;
        /// <summary>
        /// Keyed by module name with the default case-sensitive comparer. Fallback results are
        /// stored too, so discovery and file checks run once per name. Nothing removes entries, so
        /// a logo file added later is not seen by this instance.
        /// </summary>
        private readonly Dictionary<string, Uri> _iconCache = new Dictionary<string, Uri>();

        /// <summary>
        /// Both services are required; Ensure throws on a null argument.
        /// </summary>
        public GraphicalRunbookIconFinder(IDiscoveryService discoveryService, IFileService fileService)
        {
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            _fileService      = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        }

        /// <summary>
        /// Case order decides the result for a type that implements several interfaces. A command
        /// activity whose module name starts with the fixed prefix goes to the smart path before
        /// the general command case. A null ModuleName makes the guard compare null with true, so
        /// it falls through to the next command case. A null activity matches no type pattern and
        /// gets the default module icon.
        /// </summary>
        public Uri GetIconUrl(IActivityViewModel activity)
        {
            switch (activity)
            {
                case ICodeActivityViewModel codeActivityViewModel:
                    return GetCodeActivityIconUrl(codeActivityViewModel);
                case IRunbookActivityViewModel _:
                    return GetRunbookActivityIconUrl();
                case ICommandActivityViewModel commandActivityViewModel when commandActivityViewModel.ModuleName?.StartsWith("Evmeto.", StringComparison.Ordinal) == true:
                    return GetSmartActivityIconUrl(commandActivityViewModel.ModuleName);
                case ICommandActivityViewModel commandActivityViewModel:
                    return GetCommandActivityIconUrl(commandActivityViewModel);
                case ISmartActivityViewModel smartActivityViewModel:
                    return GetSmartActivityIconUrl(smartActivityViewModel.Model.ActivityType.ModuleName);
                default:
                    return new Uri(Icons.PowerShellModule.Icon32, UriKind.Relative);
            }
        }

        private static Uri GetRunbookActivityIconUrl()
        {
            return new Uri(Icons.GraphPowerShell.Icon32, UriKind.Relative);
        }

        /// <summary>
        /// Only workflow runbooks get their own icon; every other RunbookType gets the PowerShell
        /// icon.
        /// </summary>
        private static Uri GetCodeActivityIconUrl(ICodeActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));

            var runbookType = activity.Runbook.RunbookType;

            switch (runbookType)
            {
                case RunbookType.PowerShellWorkflow:
                    return new Uri(Icons.PowerShellWorkflow.Icon32, UriKind.Relative);
                default:
                    return new Uri(Icons.PowerShell.Icon32, UriKind.Relative);
            }
        }

        private static Uri CreateUri(string uri)
        {
            return new Uri(uri, UriKind.Relative);
        }

        /// <summary>
        /// Tries the cache, then the stock table, then a logo file, then the PowerShell icon. For
        /// example, a listed module name gets its stock icon. An unlisted module whose folder holds
        /// "&lt;Name&gt;.png" gets that file as an absolute URI. A null moduleName makes the
        /// dictionary lookup throw ArgumentNullException.
        /// </summary>
        private Uri GetSmartActivityIconUrl(string moduleName)
        {
            Uri GetStockIcon()
            {
                switch (moduleName)
                {
                    case "Evmeto.Atlassian.Jira":
                        return CreateUri(Icons.Jira.Icon32);
                    case "Evmeto.Azure.DevOps":
                        return CreateUri(Icons.AzureDevOps.Icon32);
                    case "Evmeto.Azure.Infrastructure":
                    case "Evmeto.Azure.Monitor":
                        return CreateUri(Icons.Azure.Icon32);
                    case "Evmeto.BMC.BladeLogic":
                    case "Evmeto.BMC.Remedy":
                    case "Evmeto.BMC.Atrium":
                        return CreateUri(Icons.BMC.Icon32);
                    case "Evmeto.Cherwell":
                        return CreateUri(Icons.Cherwell.Icon32);
                    case "Evmeto.DataManipulation":
                        return CreateUri(Icons.DataManipulation.Icon32);
                    case "Evmeto.EasyVista":
                        return CreateUri(Icons.EasyVista.Icon32);
                    case "Evmeto.Freshservice":
                        return CreateUri(Icons.FreshService.Icon32);
                    case "Evmeto.Oracle":
                        return CreateUri(Icons.Oracle.Icon32);
                    case "Evmeto.Salesforce":
                        return CreateUri(Icons.Salesforce.Icon32);
                    case "Evmeto.SolarWinds.ServiceDesk":
                        return CreateUri(Icons.Solarwinds.Icon32);
                    case "Evmeto.ServiceDeskPlus":
                        return CreateUri(Icons.ServiceDeskPlus.Icon32);
                    case "Evmeto.ServiceNow":
                        return CreateUri(Icons.ServiceNow.Icon32);
                    case "Evmeto.SqlServer":
                        return CreateUri(Icons.SqlServer.Icon32);
                    case "Evmeto.Slack":
                        return CreateUri(Icons.Slack.Icon32);
                    case "Evmeto.Vmware.Vsphere":
                        return CreateUri(Icons.VMware.Icon32);
                    case "Evmeto.WebAutomation":
                        return CreateUri(Icons.WebAutomation.Icon32);
                    case "Evmeto.Zendesk":
                        return CreateUri(Icons.Zendesk.Icon32);
                }

                // Null means no stock icon, so the caller goes on to the file lookup.
                return null;
            }

            if (_iconCache.TryGetValue(moduleName, out var iconUri))
            {
                return iconUri;
            }

            iconUri = GetStockIcon();

            // The && short-circuits, so the discovery and file lookup run only when the stock
            // table had no entry.
            if (iconUri == null && !TryLoadImageFileUrl(moduleName, out iconUri))
            {
                iconUri = CreateUri(Icons.PowerShell.Icon32);
            }

            // Caches whichever result was found, including the fallback.
            _iconCache[moduleName] = iconUri;

            return iconUri;
        }

        /// <summary>
        /// Exact names are checked before the prefixes, and every comparison is ordinal and
        /// case-sensitive. For example, "AzureAD" gets its own icon, "Az.Accounts" gets the Azure
        /// icon, and any other name gets the general icon. Callers reach this only after rejecting
        /// null or empty module names.
        /// </summary>
        private static Uri GetMicrosoftUri(ICommandActivityViewModel activity)
        {
            var moduleName = activity.ModuleName;
            if (moduleName == "AzureAD" || moduleName == "AzureADPreview")
            {
                return CreateUri(Icons.AzureAd.Icon32);
            }

            if ( moduleName.StartsWith("Az.", StringComparison.Ordinal ) ||
                moduleName.StartsWith("AzureRM.", StringComparison.Ordinal ) ||
                moduleName.Equals("Azure", StringComparison.Ordinal) )
            {
                return CreateUri(Icons.Azure.Icon32);
            }

            if (moduleName.StartsWith("Microsoft.Graph.", StringComparison.Ordinal))
            {
                return CreateUri(Icons.MicrosoftGraph.Icon32);
            }

            return CreateUri(Icons.Microsoft.Icon32);
        }

        /// <summary>
        /// Picks by cmdlet name, not module name, so both Variable cmdlets share one icon. Unknown
        /// names get the Icons.Microsoft entry.
        /// </summary>
        private static Uri GetAssetManagementUri(string activityName)
        {
            switch (activityName)
            {
                case "Get-AutomationCertificate":
                    return CreateUri(Icons.CertificateAsset.Icon32);
                case "Get-AutomationConnection":
                    return CreateUri(Icons.ConnectionAsset.Icon32);
                case "Get-AutomationPSCredential":
                    return CreateUri(Icons.CredentialAsset.Icon32);
                case "Get-AutomationVariable":
                case "Set-AutomationVariable":
                    return CreateUri(Icons.VariableAsset.Icon32);
                case "Start-AutomationRunbook":
                    return CreateUri(Icons.GraphPowerShell.Icon32);
                case "Wait-AutomationJob":
                    return CreateUri(Icons.RunbookJob.Icon32);
                default:
                    return CreateUri(Icons.Microsoft.Icon32);
            }
        }

        private Uri GetCommandActivityIconUrl(ICommandActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));

            var moduleName = activity.ModuleName;

            // Asset cmdlets are resolved by activity name before the cache and are never cached,
            // because module names that IsNullOrEmpty accepts or the shared asset module would map
            // several activities to one key.
            if (moduleName.IsNullOrEmpty() || moduleName.Equals("Orchestrator.AssetManagement.Cmdlets", StringComparison.Ordinal))
            {
                return GetAssetManagementUri(activity.Name);
            }

            // On a miss, TryGetValue leaves iconUri null, and the checks below rely on that.
            if (_iconCache.TryGetValue(moduleName, out var iconUri))
            {
                return iconUri;
            }

            if (_discoveryService.TryGetModule(moduleName, out var module))
            {
                // Company names must match exactly. Any other company leaves iconUri null for the
                // logo-file attempt.
                switch (module.CompanyName)
                {
                    case "Microsoft Corporation":
                    case "Microsoft":
                        iconUri = GetMicrosoftUri(activity);
                        break;
                    case "Amazon.com, Inc":
                        iconUri = CreateUri(Icons.AmazonAws.Icon32);
                        break;
                    case "VMware, Inc.":
                        iconUri = CreateUri(Icons.VMware.Icon32);
                        break;
                }

                if (iconUri == null)
                {
                    TryLoadImageFileUrl(module, out iconUri);
                }
            }

            // Reached when the module was not discovered or had neither a known company nor a logo
            // file.
            if (iconUri == null)
            {
                iconUri = new Uri(Icons.PowerShellModule.Icon32, UriKind.Relative);
            }

            _iconCache[moduleName] = iconUri;
            return iconUri;
        }

        /// <summary>
        /// Looks the module up by name and then tries its logo. The explicit null assignment is
        /// needed because a failed TryGetModule short-circuits past the call that would have set
        /// result.
        /// </summary>
        private bool TryLoadImageFileUrl(string moduleName, out Uri result)
        {
            if (_discoveryService.TryGetModule(moduleName, out var module) && TryLoadImageFileUrl(module, out result))
            {
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Looks for "&lt;module.Name&gt;.png" in the folder of module.Path. For example, Path
        /// "C:\Mods\Foo\Foo.psd1" with Name "Foo" checks "C:\Mods\Foo\Foo.png". An empty directory
        /// part skips the check.
        /// </summary>
        private bool TryLoadImageFileUrl(PowerShellModule module, out Uri result)
        {
            var dir = Path.GetDirectoryName(module.Path);
            if (!string.IsNullOrEmpty(dir))
            {
                var logoPath = Path.Combine(dir, module.Name + ".png");
                if (_fileService.FileExists(logoPath))
                {
                    result = new Uri(logoPath, UriKind.Absolute);
                    return true;
                }
            }

            result = null;
            return false;
        }
    }
}
