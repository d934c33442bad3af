/*
 * Holds the user's settings as change-notifying properties, loads them from the application
 * settings store on construction and writes them back automatically. The constructor first copies
 * the stored values into the properties and only then subscribes to Changed, so the initial
 * loading does not trigger a save. After that, each change raised through RaiseAndSetIfChanged
 * restarts a 250 ms throttle on the UI scheduler, and a single Save runs once changes stop. Values
 * with private setters are read only at startup and are never written back.
 */
using System;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio
{
    public sealed class UserOptions : ReactiveObject,
                               IUserOptions,
                               IAzureUserOptions,
                               IDatabaseUserOptions,
                               IRunbookUserOptions,
                               ITeamSettings
    {
        /// <summary>
        /// 1048576000 bytes is 1000 × 1048576, that is 1000 MiB.
        /// </summary>
        public long MaxDatabaseSizeInBytes { get; } = 1048576000;

        public int MaxDatabaseObjectTypes { get; } = 100;

        private System.Guid? _activeAutomationAccount;
        private string _activeTenant;
        private string _activeTheme;
        private TimeSpan _azureRefreshInterval;
        private double _resourcePanelWidth;
        private string _testRunnerPlacement;
        private string _activeTeamProfile;
        private string _activeTeamRepository;

        private double _propertiesPanelWidth;
        private string _databasePath;
        private string _shellPlacement;

        /// <summary>
        /// Serializes the throttled saves so that two of them never run at the same time.
        /// </summary>
        private readonly object _lock = new object();

        public UserOptions()
        {
            LoadDefaultSettings();
            // Throttle restarts its 250 ms timer on every change; for example, three panel-width
            // changes 100 ms apart produce one Save 250 ms after the last of them.
            this.Changed.Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)                
                .Synchronize(_lock)
                .Subscribe(_ => Save());
        }

        public System.Uri ActiveDirectoryAuthority { get; private set; }

        public System.Uri AutomationManagementUri { get; private set; }

        public Guid? ActiveAutomationAccount
        {
            get { return _activeAutomationAccount; }
            set { this.RaiseAndSetIfChanged(ref _activeAutomationAccount, value); }
        }

        public string ActiveTheme
        {
            get { return _activeTheme; }
            set { this.RaiseAndSetIfChanged(ref _activeTheme, value); }
        }

        public string ActiveTenant
        {
            get { return _activeTenant; }
            set { this.RaiseAndSetIfChanged(ref _activeTenant, value); }
        }

        public string ActiveTeamProfile
        {
            get { return _activeTeamProfile; }
            set { this.RaiseAndSetIfChanged(ref _activeTeamProfile, value); }
        }

        public string ActiveTeamRepository
        {
            get { return _activeTeamRepository; }
            set { this.RaiseAndSetIfChanged(ref _activeTeamRepository, value); }
        }

        /// <summary>
        /// When the stored value does not parse as a GUID, a new random one is generated on each
        /// start, because Save does not write this property back.
        /// </summary>
        public Guid DefaultApplicationId { get; private set; }

        public Uri DefaultRedirectUri { get; private set; }

        public TimeSpan AzureRefreshInterval
        {
            get { return _azureRefreshInterval; }
            set { this.RaiseAndSetIfChanged(ref _azureRefreshInterval, value); }
        }

        public double PropertiesPanelWidth
        {
            get { return _propertiesPanelWidth; }
            set { this.RaiseAndSetIfChanged(ref _propertiesPanelWidth, value); }
        }

        public double ResourcesPanelWidth
        {
            get { return _resourcePanelWidth; }
            set { this.RaiseAndSetIfChanged(ref _resourcePanelWidth, value); }
        }

        /// <summary>
        /// Plain auto-property: setting it raises no change notification, so on its own it does not
        /// schedule a Save, but its value is persisted whenever Save runs for another change.
        /// </summary>
        public string ActivityStrokeColor { get; set; }

        public string LinkStrokeColor { get; set; }

        public string DatabaseLicenseKey { get; private set; }

        public string DatabasePath
        {
            get { return _databasePath; }
            set { this.RaiseAndSetIfChanged(ref _databasePath, value); }
        }

        public string ShellPlacement
        {
            get { return _shellPlacement; }
            set { this.RaiseAndSetIfChanged(ref _shellPlacement, value); }
        }

        public string TestRunnerPlacement
        {
            get { return _testRunnerPlacement; }
            set { this.RaiseAndSetIfChanged(ref _testRunnerPlacement, value); }
        }

        private void LoadDefaultSettings()
        {
            // An empty or malformed stored value leaves the account null.
            ActiveAutomationAccount = ParseGuid(Properties.Settings.Default.ActiveAutomationAccount);
            ActiveTenant = Properties.Settings.Default.ActiveTenant;
            // Stored as whole seconds; for example, 300 gives a five-minute interval.
            AzureRefreshInterval = TimeSpan.FromSeconds(Properties.Settings.Default.AzureRefreshInterval);
            DefaultApplicationId = ParseGuid(Properties.Settings.Default.DefaultApplicationId) ?? Guid.NewGuid();
            DefaultRedirectUri = Properties.Settings.Default.DefaultRedirectUri;
            ActiveDirectoryAuthority = Properties.Settings.Default.AADAuthority;
            AutomationManagementUri = Properties.Settings.Default.AutomationManagementUri;
            ActiveTheme = Properties.Settings.Default.Theme;

            ActivityStrokeColor = Properties.Settings.Default.ActivityStrokeColor;
            LinkStrokeColor = Properties.Settings.Default.LinkStrokeColor;

            PropertiesPanelWidth = Properties.Settings.Default.PropertiesPanelWidth;
            ResourcesPanelWidth = Properties.Settings.Default.ResourcesPanelWidth;

            ShellPlacement = Properties.Settings.Default.ShellPlacement;
            TestRunnerPlacement = Properties.Settings.Default.TestRunnerPlacement;

            // Environment variables are expanded once here, so a path starting with %LOCALAPPDATA%
            // becomes absolute, and a missing setting becomes an empty string; Save then stores
            // the expanded form.
            DatabasePath = Environment.ExpandEnvironmentVariables(Properties.Settings.Default.DatabasePath ?? string.Empty);
            DatabaseLicenseKey = Properties.Settings.Default.DatabaseLicense;

            ActiveTeamProfile = Properties.Settings.Default.ActiveTeamProfile;
            ActiveTeamRepository = Properties.Settings.Default.ActiveTeamRepository;
        }

        /// <summary>
        /// Copies the editable properties into the settings store and persists it; the throttled
        /// subscription calls it, and it is public so it can also be called directly.
        /// </summary>
        public void Save()
        {
            // The "D" format with the invariant culture gives the hyphenated 36-character form
            // that ParseGuid reads back; a null account is stored as null.
            Properties.Settings.Default.ActiveAutomationAccount = ActiveAutomationAccount?.ToString("D", System.Globalization.CultureInfo.InvariantCulture);
            // The cast truncates fractions, so 90.7 seconds is stored as 90.
            Properties.Settings.Default.AzureRefreshInterval = (int)AzureRefreshInterval.TotalSeconds;
            Properties.Settings.Default.ActiveTenant = ActiveTenant;
            Properties.Settings.Default.Theme = ActiveTheme;

            Properties.Settings.Default.ActivityStrokeColor = ActivityStrokeColor;
            Properties.Settings.Default.LinkStrokeColor = LinkStrokeColor;

            Properties.Settings.Default.PropertiesPanelWidth = PropertiesPanelWidth;
            Properties.Settings.Default.ResourcesPanelWidth = ResourcesPanelWidth;

            Properties.Settings.Default.ShellPlacement = ShellPlacement;
            Properties.Settings.Default.TestRunnerPlacement = TestRunnerPlacement;

            Properties.Settings.Default.DatabasePath = DatabasePath;

            Properties.Settings.Default.ActiveTeamProfile = ActiveTeamProfile;
            Properties.Settings.Default.ActiveTeamRepository = ActiveTeamRepository;

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Returns null instead of throwing for null, empty or malformed input, since Guid.TryParse
        /// reports all of these as failures.
        /// </summary>
        private static Guid? ParseGuid(string value)
        {
            return Guid.TryParse(value, out var guid)
                ? guid
                : (Guid?)null;
        }
    }
}
