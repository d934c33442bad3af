/*
 * Builds the application's services in dependency order, registers each one as a constant in the
 * Splat locator, and drives a splash screen while they load. Bootstrap creates the synchronous UI
 * services first, shows the splash, then runs DoStartupAsync through an observable. On success,
 * OnStartupComplete runs on the main thread: it shows the shell, enforces the license, restores
 * the active automation account and opens the first document. On failure, the error is shown and
 * the app shuts down. Most services are added to _cleanUp, so Dispose releases them together after
 * disconnecting from Azure.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Database.Core;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Properties;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.Views;
using NLog;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio
{
    using Application = System.Windows.Application;

    public sealed class AppBootstrapper : IDisposable
    {
        /// <summary>
        /// Hold the pending watches started by InitializeActiveAutomationAccount; assigning a new
        /// one disposes the previous one.
        /// </summary>
        private readonly SerialDisposable _accountSelector = new SerialDisposable();
        /// <summary>
        /// Owns every service attached through DisposeWith and disposes them all in Dispose.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly SerialDisposable _subscriptionSelector = new SerialDisposable();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IAutomationClientFactory _automationClientFactory;
        private IAzureService _azureService;
        private ICloudResourceStore _cloudResourceStore;
        private IDialogService _dialogService;
        private DiscoveryService _discoveryService;
        private DocumentManager _documentManager;
        private IFileService _fileService;
        private ILicenseService _licenseService;
        private MessageService _messageService;
        private ObjectDatabase _runbookStudioDatabase;
        private IShellViewModel _shell;
        
        private SplashScreenViewModel _splashScreen;
        private TeamService _teamService;
        private ITenantService _tenantsService;
        private UserOptions _userOptions;
        private ViewModelFactory _viewModelFactory;
        private IWindowManager _windowManager;

        public AppBootstrapper(Application application)
        {
            Application = Ensure.Any.IsNotNull(application, nameof(application));
        }

        public Application Application { get; }

        public void Dispose()
        {
            _azureService?.DisconnectFromAzure();
            _cleanUp?.Dispose();
        }

        /// <summary>
        /// These services are created before the splash screen because ShowSplashScreen needs the
        /// window manager and message service. They are also created before DoStartupAsync, which
        /// depends on the user options and the file service.
        /// </summary>
        public void Bootstrap(string[] args)
        {
            string productVersion = GetProductVersion();
            Logger.Info("Staring Runbook Studio (" + productVersion + ")");

            RegisterViewsForViewModels();
            
            _windowManager = new WindowManager();
            RegisterConstant(_windowManager, typeof(IWindowManager));
            
            _userOptions = new UserOptions();
            RegisterConstant(_userOptions, typeof(IUserOptions));

            _fileService = new FileService();
            RegisterConstant(_fileService, typeof(IFileService));
            
            _messageService = new MessageService();
            RegisterConstant(_messageService, typeof(IMessageService));
            
            _viewModelFactory = new ViewModelFactory(_userOptions);
            RegisterConstant(_viewModelFactory, typeof(IViewModelFactory));
            
            _dialogService = new DialogService(_windowManager, _viewModelFactory);
            RegisterConstant(_dialogService, typeof(IDialogService));

            ShowSplashScreen();

            string initialDocument = args.FirstOrDefault();
            // A failure anywhere in startup is turned by Catch into a single false value, and
            // Where drops it, so OnStartupComplete runs only after DoStartupAsync returns true.
            Observable.FromAsync(DoStartupAsync)
                .ObserveOn(RxApp.MainThreadScheduler)
                // ReSharper disable once ConvertClosureToMethodGroup
                .Catch<bool, Exception>(exception => OnStartupFailed(exception))
                .Where(x => x)
                // ReSharper disable once ConvertClosureToMethodGroup
                .Subscribe(_ => OnStartupComplete(initialDocument));
        }

        /// <summary>
        /// Returns silently until InitializeDocumentManager has run, so documents requested before
        /// startup completes are not opened. An empty path creates a new Graph PowerShell runbook.
        /// Only RunbookStudioException is shown as a dialog; other exceptions propagate.
        /// </summary>
        public void OpenInitialDocument(string filePath)
        {
            if (_documentManager == null)
                return;

            try
            {
                if (filePath.IsNullOrEmpty())
                    _documentManager.NewGraphPowerShellRunbook();
                else
                    _documentManager.OpenRunbook(filePath);
            }
            catch (RunbookStudioException e)
            {
                _dialogService.ShowError(e);
            }
        }

        /// <summary>
        /// A null license status counts as invalid. The dialog gives the user a chance to supply a
        /// license, and the status is checked again afterwards; if it is still not valid, the app
        /// shuts down.
        /// </summary>
        private void CheckForValidLicense()
        {
            if (_licenseService.AppLicenseStatus?.IsValid == true)
                return;

            _dialogService.ShowLicenseInformationDialog();

            if (_licenseService.AppLicenseStatus?.IsValid != true)
                Application.Shutdown();
        }

        /// <summary>
        /// Order matters: the tenant, discovery and team services read the database; licensing
        /// reads the discovered modules; Azure needs the license and tenant services; and the
        /// document manager needs the team service.
        /// </summary>
        private async Task<bool> DoStartupAsync()
        {
            await InitializeDatabase();
            await InitTenantService();

            await InitializeDiscoveryService();
            await InitializeLicensingService();
            await InitializeVersionControlService();

            InitializeAzureServices();
            InitializeDocumentManager();
            
            return true;
        }

        private static string GetProductVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }

        /// <summary>
        /// Restores the saved active account. It stops without change if no id is stored, the
        /// account is not in the cloud resource store, or its parent subscription is missing.
        /// </summary>
        private void InitializeActiveAutomationAccount()
        {
            Guid? activeAccountId = _userOptions.ActiveAutomationAccount;
            if (!activeAccountId.HasValue)
                return;

            AutomationAccount account = _cloudResourceStore.FindById<AutomationAccount>(activeAccountId.Value);
            if (account == null)
                return;

            Subscription subscription = _cloudResourceStore.FindById<Subscription>(account.ParentId);
            if (subscription == null)
                return;

            // Take(1) waits for the first change the Azure service reports for this key, then sets
            // the active item once on the UI thread.
            _subscriptionSelector.Disposable = _azureService.Subscriptions.Watch(subscription.Id)
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { _azureService.ActiveSubscription = subscription; });

            _accountSelector.Disposable = _azureService.AutomationAccounts.Watch(account.Id)
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { _azureService.ActiveAutomationAccount = account; });
            
        }

        #region Bootstrap services

        private async Task InitTenantService()
        {
            _tenantsService = new TenantService(_fileService, _messageService, _runbookStudioDatabase)
                .DisposeWith(_cleanUp);
            RegisterConstant(_tenantsService, typeof(ITenantService));

            // Requires InitializeDatabase to have run first, because the tenant service is built
            // on _runbookStudioDatabase.
            await _tenantsService.InitializeAsync(_userOptions.ActiveTenant);
        }

        private void InitializeAzureServices()
        {
            UpdateSplashScreenStatus("Loading Azure Resources...");

            _automationClientFactory = new AutomationClientFactory(_cloudResourceStore);
            RegisterConstant(_automationClientFactory, typeof(IAutomationClientFactory));

            _azureService = new AzureService(_automationClientFactory, _cloudResourceStore, _licenseService, _messageService, _tenantsService, _userOptions)
                .DisposeWith(_cleanUp);
            RegisterConstant(_azureService, typeof(IAzureService));
        }

        private async Task InitializeDatabase()
        {
            UpdateSplashScreenStatus("Loading Database...");

            // The license key and encryption flag are static settings, so they are applied before
            // the database instance is constructed.
            ObjectDatabase.SetLicenseKey(_userOptions.DatabaseLicenseKey);
            ObjectDatabase.IsEncrypted = true;
            _runbookStudioDatabase = new ObjectDatabase(
                _userOptions.DatabasePath,
                _userOptions.MaxDatabaseSizeInBytes,
                _userOptions.MaxDatabaseObjectTypes).DisposeWith(_cleanUp);

            // If the stored RunbookAsset type lacks the "_tags" field, the whole type is dropped,
            // discarding its stored objects, so later writes use the current shape.
            if (await IsRunbookAssetTypeMissingTags())
            {
                await _runbookStudioDatabase.DropType<RunbookAsset>();
            }

            _cloudResourceStore = new CloudResourceStore(_runbookStudioDatabase).DisposeWith(_cleanUp);
            await _cloudResourceStore.LoadResourcesAsync();
        }



        private async Task InitializeDiscoveryService()
        {
            // These guards make a call made out of order in DoStartupAsync fail immediately
            // instead of building a service on null dependencies.
            Ensure.Any.IsNotNull(_runbookStudioDatabase);
            Ensure.Any.IsNotNull(_fileService);
            Ensure.Any.IsNotNull(_messageService);
            Ensure.Any.IsNotNull(_tenantsService);

            _discoveryService = new DiscoveryService(ApplicationFolders.UserDataFolder, _runbookStudioDatabase, 
                _fileService, _messageService, _tenantsService).DisposeWith(_cleanUp);
            RegisterConstant(_discoveryService, typeof(IDiscoveryService));

            await _discoveryService.InitializeAsync();
        }

        private void InitializeDocumentManager()
        {
            UpdateSplashScreenStatus("Initializing document manager ...");
            _documentManager = new DocumentManager(ApplicationFolders.UserDataFolder, _dialogService, _fileService,
                _messageService, _teamService, _viewModelFactory.RunbookSerializer, _viewModelFactory).DisposeWith(_cleanUp);
            _documentManager.Initialize();
            RegisterConstant(_documentManager, typeof(IDocumentManager));
        }

        private async Task InitializeLicensingService()
        {
            UpdateSplashScreenStatus("Validating Licenses...");

            // The licenses folder is created first so that LicenseService has a directory to read
            // from.
            _fileService.CreateDirectory(ApplicationFolders.Licenses);

            _licenseService = new LicenseService(
                ApplicationFolders.Licenses,
                _cloudResourceStore,
                _discoveryService.Modules,
                _fileService).DisposeWith(_cleanUp);

            RegisterConstant(_licenseService, typeof(ILicenseService));

            // The application license is validated before module licenses; CheckForValidLicense
            // later reads the resulting status.
            await _licenseService.ValidateApplicationLicense();
            await _licenseService.ValidateModuleLicenses();
        }

        private void InitializeShell()
        {
            _shell = _viewModelFactory.CreateShellViewModel();
            RegisterConstant(_shell, typeof(IShellViewModel));
            _shell.DisposeWith(_cleanUp);

            // Closes whatever window is currently the main window before showing the shell.
            // Because OnStartup sets explicit shutdown mode, closing it does not end the app.
            Application.Current.MainWindow?.Close();
            _windowManager.ShowWindow(_shell);
            Window mainWindow = Application.Current.MainWindow;
            // Sets sizing to manual on the window that is MainWindow after the shell is shown, so
            // its size stops tracking its content.
            if (mainWindow != null)
                mainWindow.SizeToContent = SizeToContent.Manual;
        }

        private async Task InitializeVersionControlService()
        {
            UpdateSplashScreenStatus("Loading repositories ...");
            _teamService = new TeamService(_runbookStudioDatabase, _fileService, _messageService, _userOptions).DisposeWith(_cleanUp);
            RegisterConstant(_teamService, typeof(ITeamService));

            // A VersionControlException is only logged and startup continues without a working
            // repository; any other exception still reaches OnStartupFailed.
            try
            {
               await _teamService.InitializeAsync();
            }
            catch (VersionControlException e)
            {
                Logger.Error("Failed to open Git repository. " + e.Message);
            }
        }

        #endregion

        #region UI




        /// <summary>
        /// The shell is shown before the license check, which may shut the app down. The document
        /// opens last, once the document manager and active account are in place.
        /// </summary>
        private void OnStartupComplete(string initialDocument)
        {
            UpdateSplashScreenStatus("Initializing Shell...");

            InitializeShell();
            CheckForValidLicense();
            InitializeActiveAutomationAccount();
            
            OpenInitialDocument(initialDocument);
        }

        private IObservable<bool> OnStartupFailed(Exception exception)
        {
            _messageService.ShowError(exception.Message);
            Application.Shutdown();

            // Returning false rather than rethrowing lets the Where filter in Bootstrap end the
            // sequence quietly.
            return Observable.Return(false);
        }

        private static void RegisterConstant(object value, Type serviceType)
        {
            Locator.CurrentMutable.RegisterConstant(value, serviceType);
        }

        private static void RegisterViewsForViewModels()
        {
            // The calling assembly here is the one containing Bootstrap, so views in this assembly
            // are registered for their view models.
            var callingAssembly = Assembly.GetCallingAssembly();
            Locator.CurrentMutable.RegisterViewsForViewModels(callingAssembly);
        }

        private void ShowSplashScreen()
        {
            _splashScreen = new SplashScreenViewModel(_messageService);
            _windowManager.ShowWindow(_splashScreen);
        }

        private void UpdateSplashScreenStatus(string message)
        {
            // Valid only after ShowSplashScreen has created _splashScreen.
            _splashScreen.Status = message;
        }

        /// <summary>
        /// Returns true only when a matching type exists and lacks "_tags". When no type name
        /// starts with the RunbookAsset full name, the null result compares unequal to false, so
        /// the result is false and nothing is dropped.
        /// </summary>
        private async Task<bool> IsRunbookAssetTypeMissingTags()
        {
            DatabaseObjectType runbookAssetType = (await _runbookStudioDatabase.GetObjectTypes())
                .FirstOrDefault(x => x.Name.StartsWith(typeof(RunbookAsset).FullName, StringComparison.Ordinal));

            return runbookAssetType?.Fields.ContainsKey("_tags") == false;
        }

        #endregion
    }
}
