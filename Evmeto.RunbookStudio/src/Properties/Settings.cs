// The program's settings: each setting that UserOptions, App, AppBootstrapper and the views read or write,
// per user unless noted.
using System;
using System.Configuration;
using System.IO;

namespace Evmeto.RunbookStudio.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Folder of the object database when none is stored: under the user's local data folder, next to the
        /// folders ApplicationFolders names.
        /// </summary>
        private static string DefaultDatabasePath => Path.Combine(Helpers.ApplicationFolders.UserDataFolder, "Database");

        /// <summary>True until the values of a previous version have been pulled in once (App).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get => (bool)this[nameof(UpgradeRequired)];
            set => this[nameof(UpgradeRequired)] = value;
        }

        /// <summary>Id of the automation account selected when the program last ran ("D" format), or empty.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveAutomationAccount
        {
            get => (string)this[nameof(ActiveAutomationAccount)];
            set => this[nameof(ActiveAutomationAccount)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveTenant
        {
            get => (string)this[nameof(ActiveTenant)];
            set => this[nameof(ActiveTenant)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveTeamProfile
        {
            get => (string)this[nameof(ActiveTeamProfile)];
            set => this[nameof(ActiveTeamProfile)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveTeamRepository
        {
            get => (string)this[nameof(ActiveTeamRepository)];
            set => this[nameof(ActiveTeamRepository)] = value;
        }

        /// <summary>How often the Azure resources are refreshed, in seconds.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public int AzureRefreshInterval
        {
            get => (int)this[nameof(AzureRefreshInterval)];
            set => this[nameof(AzureRefreshInterval)] = value;
        }

        /// <summary>
        /// Client id used for the Azure sign-in. Empty: UserOptions then takes a new id on each start (see
        /// UserOptions.LoadDefaultSettings); a registered application's id belongs here.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultApplicationId => (string)this[nameof(DefaultApplicationId)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost")]
        public Uri DefaultRedirectUri => (Uri)this[nameof(DefaultRedirectUri)];

        /// <summary>Azure Active Directory (Entra ID) authority of the public Azure cloud.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://login.microsoftonline.com/")]
        public Uri AADAuthority => (Uri)this[nameof(AADAuthority)];

        /// <summary>Azure Resource Manager endpoint of the public Azure cloud.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://management.azure.com/")]
        public Uri AutomationManagementUri => (Uri)this[nameof(AutomationManagementUri)];

        /// <summary>Where "Send feedback" points (the maker's site, as AboutViewModel names it).</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://www.evmeto.example")]
        public Uri FeedbackUri => (Uri)this[nameof(FeedbackUri)];

        /// <summary>"Light" or "Dark" (CurrentThemeResourceDictionary and Glyphs read it).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("Light")]
        public string Theme
        {
            get => (string)this[nameof(Theme)];
            set => this[nameof(Theme)] = value;
        }

        /// <summary>Colour text that ColorConverter reads (OptionsViewModel).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FF1E90FF")]
        public string ActivityStrokeColor
        {
            get => (string)this[nameof(ActivityStrokeColor)];
            set => this[nameof(ActivityStrokeColor)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FF808080")]
        public string LinkStrokeColor
        {
            get => (string)this[nameof(LinkStrokeColor)];
            set => this[nameof(LinkStrokeColor)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double PropertiesPanelWidth
        {
            get => (double)this[nameof(PropertiesPanelWidth)];
            set => this[nameof(PropertiesPanelWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double ResourcesPanelWidth
        {
            get => (double)this[nameof(ResourcesPanelWidth)];
            set => this[nameof(ResourcesPanelWidth)] = value;
        }

        /// <summary>Window placement text written by WindowPlacement.GetPlacement; empty until the shell closes once.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ShellPlacement
        {
            get => (string)this[nameof(ShellPlacement)];
            set => this[nameof(ShellPlacement)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TestRunnerPlacement
        {
            get => (string)this[nameof(TestRunnerPlacement)];
            set => this[nameof(TestRunnerPlacement)] = value;
        }

        /// <summary>
        /// Folder of the object database. Stored empty by default, and read as the folder under the user's
        /// local data folder then (setting defaults are constant text, the data folder is not).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DatabasePath
        {
            get
            {
                string path = (string)this[nameof(DatabasePath)];
                return string.IsNullOrWhiteSpace(path) ? DefaultDatabasePath : path;
            }
            set => this[nameof(DatabasePath)] = value;
        }

        /// <summary>Licence key handed to the object database; empty: none.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string DatabaseLicense => (string)this[nameof(DatabaseLicense)];
    }
}
