/*
 * Holds the application's built-in image paths as static entries. Each entry is a slash-rooted
 * relative path that callers such as the icon finder wrap in a relative Uri. Integration entries
 * set only Icon32, so their Icon16 stays null; asset, job and runbook entries set both sizes.
 * ScreenShot alone stores ready-made Uri objects through UriIconInfo. The entries are plain public
 * static fields, set once when the type initializes, so assigning one changes the image for every
 * later reader.
 */
using System;
using JetBrains.Annotations;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// This file contains references to file paths from the Include/Images directory.
    /// It is convient to use this file when looking up icons since various modules
    /// are able to export an Icons.cs file which also contains full paths for a dependent
    /// module rather than just /Images/ResourceFile.png
    /// This attempts to ensure conflicts are avoided
    /// </summary>
    internal static class Icons
    {
        /// <summary>
        /// Used only by the ScreenShot initializer, which needs Uri values rather than strings.
        /// </summary>
        private static Uri CreateUri(string path)
        {
            return new Uri(path, UriKind.Relative);
        }

        /// <summary>
        /// The annotation records that consumers may read Icon32 without a null check.
        /// </summary>
        [NotNull]
        public static IconInfo RunbookStudio = new IconInfo { Icon32 = "/Images/RunbookStudio_32x32.png" };
        [NotNull]
        public static IconInfo AmazonAws = new IconInfo { Icon32 = "/Images/Integrations/AWS.png" };
        [NotNull]
        public static IconInfo Azure = new IconInfo { Icon32 = "/Images/Integrations/Azure.png" };
        [NotNull]
        public static IconInfo AzureAd = new IconInfo { Icon32 = "/Images/Integrations/AzureAD.png" };
        [NotNull]
        public static IconInfo AzureDevOps = new IconInfo { Icon32 = "/Images/Integrations/AzureDevOps.png" };
        [NotNull]
        public static IconInfo BMC = new IconInfo { Icon32 = "/Images/Integrations/BMC.png" };
        [NotNull]
        public static IconInfo Cherwell = new IconInfo { Icon32 = "/Images/Integrations/Cherwell.png" };
        [NotNull]
        public static IconInfo DataManipulation = new IconInfo { Icon32 = "/Images/Integrations/DataManipulation.png" };
        [NotNull]
        public static IconInfo EasyVista = new IconInfo { Icon32 = "/Images/Integrations/EasyVista.png" };
        [NotNull]
        public static IconInfo FreshService = new IconInfo { Icon32 = "/Images/Integrations/Freshservice.png" };
        [NotNull]
        public static IconInfo Jira = new IconInfo { Icon32 = "/Images/Integrations/Jira.png" };
        [NotNull]
        public static IconInfo Microsoft = new IconInfo { Icon32 = "/Images/Integrations/Microsoft.png" };
        [NotNull]
        public static IconInfo MicrosoftGraph = new IconInfo { Icon32 = "/Images/Integrations/Microsoft.Graph.png" };
        [NotNull]
        public static IconInfo Oracle = new IconInfo { Icon32 = "/Images/Integrations/Oracle.png" };
        [NotNull]
        public static IconInfo Salesforce = new IconInfo { Icon32 = "/Images/Integrations/Salesforce.png" };
        [NotNull]
        public static IconInfo ServiceDeskPlus = new IconInfo { Icon32 = "/Images/Integrations/ManageEngine.png" };
        [NotNull]
        public static IconInfo ServiceNow = new IconInfo { Icon32 = "/Images/Integrations/ServiceNow.png" };
        [NotNull]
        public static IconInfo Slack = new IconInfo { Icon32 = "/Images/Integrations/Slack.png" };
        [NotNull]
        public static IconInfo Solarwinds = new IconInfo { Icon32 = "/Images/Integrations/Solarwinds.png" };
        [NotNull]
        public static IconInfo SqlServer = new IconInfo { Icon32 = "/Images/Integrations/SQLServer.png" };
        [NotNull]
        public static IconInfo VMware = new IconInfo { Icon32 = "/Images/Integrations/VMware.png" };
        [NotNull]
        public static IconInfo WebAutomation = new IconInfo { Icon32 = "/Images/Integrations/WebAutomation.png" };
        [NotNull]
        public static IconInfo Zendesk = new IconInfo { Icon32 = "/Images/Integrations/Zendesk.png" };
        /// <summary>
        /// The generic module image, used as the default for unrecognised activities and command
        /// modules with no other match.
        /// </summary>
        [NotNull]
        public static IconInfo PowerShellModule = new IconInfo { Icon32 = "/Images/Integrations/PowerShell.png" };
        /// <summary>
        /// The asset entries back the icon finder's cmdlet-name switch for asset management
        /// cmdlets.
        /// </summary>
        [NotNull]
        public static IconInfo CertificateAsset = new IconInfo { Icon32 = "/Images/CertificateAsset_32x32.png", Icon16 = "/Images/CertificateAsset_16x36.png" };
        [NotNull]
        public static IconInfo ConnectionAsset = new IconInfo { Icon32 = "/Images/ConnectionAsset_32x32.png", Icon16 = "/Images/ConnectionAsset_16x36.png" };
        [NotNull]
        public static IconInfo CredentialAsset = new IconInfo { Icon32 = "/Images/CredentialAsset_32x32.png", Icon16 = "/Images/CredentialAsset_16x36.png" };
        [NotNull]
        public static IconInfo VariableAsset = new IconInfo { Icon32 = "/Images/VariableAsset_32x32.png", Icon16 = "/Images/VariableAsset_16x36.png" };
        /// <summary>
        /// Shown for the job-wait cmdlet; it reuses the test draft image files.
        /// </summary>
        [NotNull]
        public static IconInfo RunbookJob = new IconInfo { Icon32 = "/Images/TestDraft_32x32.png", Icon16 = "/Images/TestDraft_16x36.png" };
        /// <summary>
        /// Unlike the other entries, this holds Uri objects, so readers use Icon32 directly without
        /// building a Uri.
        /// </summary>
        [NotNull]
        public static UriIconInfo ScreenShot = new UriIconInfo { Icon32 = CreateUri("/Images/ScreenShot_32x32.png"), Icon16 = CreateUri("/Images/ScreenShot_16x16.png") };
        [NotNull]
        public static IconInfo PowerShellWorkflow = new IconInfo { Icon32 = "/Images/PowerShellWorkflow_32x32.png", Icon16 = "/Images/PowerShellWorkflow_16x16.png" };
        /// <summary>
        /// Used as the fallback for smart modules without a stock icon or logo, and for code
        /// activities that are not workflows.
        /// </summary>
        [NotNull]
        public static IconInfo PowerShell = new IconInfo { Icon32 = "/Images/PowerShell_32x32.png", Icon16 = "/Images/PowerShell_16x16.png" };
        /// <summary>
        /// Shared by runbook activities and the runbook start cmdlet.
        /// </summary>
        [NotNull]
        public static IconInfo GraphPowerShell = new IconInfo { Icon32 = "/Images/GraphPowerShell_32x32.png", Icon16 = "/Images/GraphPowerShell_16x16.png" };
    }

    // Contains relative uris
    public class IconInfo
    {
        /// <summary>
        /// Stored as strings; readers turn them into Uri values with UriKind.Relative. Null unless
        /// the entry sets it.
        /// </summary>
        public string Icon16 { get; set; }
        public string Icon32 { get; set; }
    }

    // Contains relative uris
    public class UriIconInfo
    {
        /// <summary>
        /// Holds ready-made relative Uri values for readers that need Uri objects.
        /// </summary>
        public Uri Icon16 { get; set; }
        public Uri Icon32 { get; set; }
    }
}
