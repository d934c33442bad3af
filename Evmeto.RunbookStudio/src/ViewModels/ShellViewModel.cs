/*
 * Runs the main window: it takes the Azure, license, document and Git services and turns their
 * observable caches into sorted read-only collections. Those collections are updated on the UI
 * thread and feed derived properties and the enabled state of the menu and toolbar commands. Most
 * subscriptions made in the constructor go into _cleanUp, and Dispose tears them down together.
 * ActiveRepository and ActiveProfile follow TeamService, and changes the user makes to them flow
 * back to TeamService. The commands hand their work to DocumentManager, DialogService and
 * TeamService, and report failures through the base class's ShowError, ShowInfo and
 * ShowStatusMessage helpers.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Shell View Model.
    /// </summary>
    public sealed partial class ShellViewModel : RunbookStudioScreen, IShellViewModel, IDisposable
    {
        #region Fields

        /// <summary>
        /// The ReadOnlyObservableCollection fields are assigned once, through Bind(out ...) in the
        /// constructor. After that DynamicData keeps them in step with their source caches, and the
        /// view reads them through the matching properties.
        /// </summary>
        private readonly ReadOnlyObservableCollection<AutomationAccount> _automationAccounts;
        private readonly ReadOnlyObservableCollection<GitBranch> _branches;
        /// <summary>
        /// Each ObservableAsPropertyHelper holds the latest value of a stream created with
        /// ToProperty in the constructor. The matching property getter returns its Value, and a
        /// change notification is raised whenever the stream emits.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _connectionStatus;
        private readonly ReadOnlyObservableCollection<IDocumentViewModel> _documents;
        private readonly ReadOnlyObservableCollection<GitProfile> _gitProfiles;
        private readonly ObservableAsPropertyHelper<bool> _hasChanges;
        private readonly ObservableAsPropertyHelper<bool> _isVersionControlEnabled;
        private readonly ObservableAsPropertyHelper<int> _remoteCount;
        private readonly ReadOnlyObservableCollection<GitRepository> _repositories;
        private readonly ObservableAsPropertyHelper<bool> _signedIn;
        private readonly ObservableAsPropertyHelper<int> _stashCount;
        private readonly ReadOnlyObservableCollection<Subscription> _subscriptions;
        /// <summary>
        /// Holds at most one profile watch at a time. Assigning a new Disposable to a
        /// SerialDisposable disposes the previous one, so adding profiles one after another leaves
        /// only the most recent watch running.
        /// </summary>
        private readonly SerialDisposable _profileSelector = new SerialDisposable();
        private string _busyStatus;
        /// <summary>
        /// Collects the pipelines, commands and child view models created in the constructor, so
        /// that Dispose can release them in one call.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        /// <summary>
        /// This is the window title shown before any document becomes active; the title pipelines
        /// in the constructor replace it afterwards.
        /// </summary>
        private string _displayName = "Evmeto Runbook Studio";
        private GitProfile _activeProfile;
        private GitBranch _activeBranch;
        private bool _isGraphical;
        private bool _isBusy;
        private IRunbookStudioScreen _rightSidePane;
        private GitRepository _activeRepository;
        /// <summary>
        /// The two panel widths are written to the user options on every change except the first
        /// (see the end of the constructor).
        /// </summary>
        private double _propertiesPanelWidth;
        private double _resourcesPanelWidth;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellViewModel"/> class.
        /// </summary>
        /// <param name="userOptions">The user options.</param>
        /// <param name="azureService">The azure service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="licenseService">The license service.</param>
        /// <param name="messageService">The message service.</param>
        /// <param name="teamService">The team service.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="viewModelFactory">The viewmodel factory.</param>
        public ShellViewModel(IUserOptions userOptions, IAzureService azureService, IDialogService dialogService,
                              IFileService fileService, ILicenseService licenseService, IMessageService messageService,
                              ITeamService teamService, IDocumentManager documentManager, IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            // Each dependency is null-checked before any pipeline is built, so a missing service
            // fails construction at once instead of failing later inside a subscription.
            UserOptions = Ensure.Any.IsNotNull(userOptions, nameof(userOptions));
            AzureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            DialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            FileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            LicenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
            DocumentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            TeamService = EnsureArg.IsNotNull(teamService, nameof(teamService));
            // The factory is not stored. It is used only during construction, to create the status
            // bar, explorer, menus and product information, and it is passed on to the open menu.
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            StatusBar = viewModelFactory.CreateStatusBarViewModel();

            // Hides subscriptions flagged as excluded from synchronization and sorts the rest by
            // name. The ObserveOn before Bind means the bound collection only changes on the UI
            // thread, which is where the view reads it.
            AzureService.Subscriptions.Connect(subscription => !subscription.IsExcludedFromSynchronization)
                    .Sort(SortExpressionComparer<Subscription>.Ascending(x => x.Name))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _subscriptions)
                    .Subscribe()
                    .DisposeWith(_cleanUp);

            // Builds a new predicate each time the active subscription changes. DynamicData's
            // Filter re-evaluates every cached account whenever this observable emits, so
            // switching subscriptions swaps the visible account list in place.
            var filter = this.WhenAnyValue(x => x.AzureService.ActiveSubscription)
                             .ObserveOn(RxApp.MainThreadScheduler)
                             .Select(x => BuildAutomationAccountFilter(x));

            // Only accounts whose ParentId equals the active subscription's Id reach the list. For
            // example, with subscription Id "S1" active, an account with ParentId "S2" is filtered
            // out until "S2" becomes active.
            AzureService.AutomationAccounts.Connect(automationAccount => !automationAccount.IsExcludedFromSynchronization)
                    .Filter(filter)
                    .Sort(SortExpressionComparer<AutomationAccount>.Ascending(x => x.Name))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _automationAccounts)
                    .Subscribe()
                    .DisposeWith(_cleanUp);

            // Repositories are sorted by the last segment of their path, so "C:\repos\Ops" sorts
            // under "Ops". A path ending in a separator gives Path.GetFileName an empty key, which
            // sorts first.
            TeamService.Repository.AllRepositories
                    .Connect()
                    .Sort(SortExpressionComparer<GitRepository>.Ascending(x => Path.GetFileName(x.Path)))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _repositories)
                    .Subscribe()
                    .DisposeWith(_cleanUp);

            // Git profiles are sorted by Name for the profile selector.
            TeamService.Profiles.Connect()
                       .Sort(SortExpressionComparer<GitProfile>.Ascending(x => x.Name))
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Bind(out _gitProfiles)
                       .Subscribe()
                       .DisposeWith(_cleanUp);

            // Version control features are enabled for every license status except the starter
            // version.
            _isVersionControlEnabled = LicenseService.WhenAnyValue(x => x.AppLicenseStatus)
                                                     .Select(x => !x.IsStarterVersion)
                                                     .ToProperty(this, x => x.IsVersionControlEnabled)
                                                     .DisposeWith(_cleanUp);

            // ActiveRepository mirrors TeamService.ActiveRepository on the UI thread. Because the
            // Skip(1) subscription below watches ActiveRepository, a change that starts in
            // TeamService also reaches OnRepositoryChanged.
            this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, x => x.ActiveRepository)
                .DisposeWith(_cleanUp);

            // skip the first change to avoid re-raising events when loading for the first time
            this.WhenAnyValue(x => x.ActiveRepository)
                .Skip(1)
                .Subscribe(_ => OnRepositoryChanged());

            // skip the first change to avoid re-raising events when loading for the first time
            this.WhenAnyValue(x => x.ActiveProfile)
                .Skip(1)
                .BindTo(this, x => x.TeamService.ActiveProfile);

            // Local branches are sorted by friendly name. After each change set has been applied
            // to _branches, ActiveBranch is reset to the branch marked IsHead, or to null if none
            // is marked.
            TeamService.Branches.Local.Connect()
                       .Sort(SortExpressionComparer<GitBranch>.Ascending(x => x.FriendlyName))
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Bind(out _branches)
                       .Subscribe(_ => ActiveBranch = _branches.FirstOrDefault(x => x.IsHead))
                       .DisposeWith(_cleanUp);

            // ForAggregation().Count() emits the running number of stashes after every change set;
            // StashCount reflects it.
            _stashCount = TeamService.Stashes.Connect()
                                     .ForAggregation()
                                     .Count()
                                     .ToProperty(this, x => x.StashCount)
                                     .DisposeWith(_cleanUp);

            // RemoteCount is kept the same way. The push and pull commands require it to be
            // non-zero.
            _remoteCount = TeamService.Remotes.Connect()
                                      .ForAggregation()
                                      .Count()
                                      .ToProperty(this, x => x.RemoteCount)
                                      .DisposeWith(_cleanUp);

            // Counts only changes whose Status is not Unaltered. The count is mapped to a bool, so
            // HasChanges is true from 1 change upward.
            _hasChanges = TeamService.Changes.Connect(x => x.Status != GitFileStatus.Unaltered)
                               .ForAggregation()
                               .Count()
                               .Select(x => x != 0)
                               .ToProperty(this, x => x.HasChanges)
                               .DisposeWith(_cleanUp);

            // Open documents are mirrored into Documents without sorting, so the order follows
            // DocumentManager's cache.
            DocumentManager.Documents.Connect()
                           .ObserveOn(RxApp.MainThreadScheduler)
                           .Bind(out _documents)
                           .Subscribe()
                           .DisposeWith(_cleanUp);

            // IsGraphical is true only when the active document is a GraphicalRunbookViewModel; it
            // is false for any other type and for null.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => IsGraphical = x is GraphicalRunbookViewModel)
                .DisposeWith(_cleanUp);

            // Whenever no document is active, the right pane is given a fresh
            // DefaultDesignerViewModel. ActivateTaskScreen deactivates whatever pane was there
            // before.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .Where(x => x == null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ActivateTaskScreen(new DefaultDesignerViewModel(messageService)))
                .DisposeWith(_cleanUp);

            // IsSignedIn follows AzureService.IsSignedIn. It drives ConnectionStatus and the
            // enabled state of the sign-in and sign-out commands.
            _signedIn = this.WhenAnyValue(x => x.AzureService.IsSignedIn)
                            .ToProperty(this, x => x.IsSignedIn)
                            .DisposeWith(_cleanUp);

            // The tenant name is read at the moment IsSignedIn changes, so the text reads
            // "Connected to <tenant>" or "Disconnected". A tenant change on its own, with no
            // sign-in change, does not rebuild the text.
            _connectionStatus = this.WhenAnyValue(x => x.IsSignedIn)
                .Select(isConnected => isConnected ? $"Connected to {AzureService.Tenants.ActiveTenant}" : "Disconnected")
                .ToProperty(this, x => x.ConnectionStatus)
                .DisposeWith(_cleanUp);

            // The explorer is added to _cleanUp, so it is disposed together with the shell.
            LeftSidePane = viewModelFactory.CreateExplorerViewModel()
                                           .DisposeWith(_cleanUp);

            OpenMenu = new AppMenu.OpenMenuViewModel(DialogService, DocumentManager, viewModelFactory);
            ProductInformation = viewModelFactory.CreateProductInformationViewModel();
            NewRunbookMenu = new AppMenu.NewRunbookMenuViewModel(DocumentManager);
            AccountMenu = viewModelFactory.CreateAccountMenuViewModel();
            TeamMenu = viewModelFactory.CreateTeamMenuViewModel();

            // The five asset commands are enabled only while an automation account is selected,
            // because each handler passes AzureService.ActiveAutomationAccount to its dialog.
            var automationAccountSelected = this.WhenAnyValue(x => x.AzureService.ActiveAutomationAccount)
                                                .SelectNotNull();

            NewCertificate = ReactiveCommand.Create(OnNewCertificateAsset, automationAccountSelected);
            NewConnection = ReactiveCommand.Create(OnNewConnectionAsset, automationAccountSelected);
            NewCredential = ReactiveCommand.Create(OnNewCredentialAsset, automationAccountSelected);
            NewSchedule = ReactiveCommand.Create(OnNewScheduleAsset, automationAccountSelected);
            NewVariable = ReactiveCommand.Create(OnNewVariableAsset, automationAccountSelected);

            // Sign-out is enabled only while signed in and sign-in only while signed out, so at
            // most one of the two is available at a time.
            DisconnectAzure = CreateSignOutCommand();
            ConnectAzure = CreateSignInCommand();

            // The runbook creation commands have no can-execute condition; they call
            // DocumentManager directly.
            NewGraphPowerShellWorkflowRunbook = ReactiveCommand.Create(DocumentManager.NewGraphPowerShellWorkflowRunbook);
            NewPowerShellWorkflowRunbook = ReactiveCommand.Create(DocumentManager.NewPowerShellWorkflowRunbook);
            NewGraphPowerShellRunbook = ReactiveCommand.Create(DocumentManager.NewGraphPowerShellRunbook);
            NewPowerShellRunbook = ReactiveCommand.Create(DocumentManager.NewPowerShellRunbook);
            NewPython2Runbook = ReactiveCommand.Create(DocumentManager.NewPython2Runbook);

            // Shared condition for CloseAll and SaveAll: both are enabled while any document is
            // active.
            var canExecute = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                                 .SelectNotNull();

            CloseAll = ReactiveCommand.Create(DocumentManager.CloseAllDocuments, canExecute);
            SaveAll = ReactiveCommand.Create(DocumentManager.SaveAll, canExecute);
            // Open runs asynchronously through CreateFromTask and is always enabled. While it
            // runs, ReactiveCommand blocks a second execution.
            Open = ReactiveCommand.CreateFromTask(DocumentManager.Open);
            SaveAs = CreateSaveAsCommand();
            Close = CreateCloseCommand();
            Save = CreateSaveCommand();

            Options = ReactiveCommand.Create(DialogService.ShowUserOptionsDialog);
            SmartConnections = ReactiveCommand.Create(OnSmartConnections);

            AddGitProfile = ReactiveCommand.Create(OnAddGitProfile);

            // OnExit closes the main window only once every document has actually closed.
            Exit = ReactiveCommand.Create(OnExit);

            CloneRepository = ReactiveCommand.Create(DialogService.ShowCloneRepositoryDialog);
            InitRepository = ReactiveCommand.Create(DialogService.ShowInitGitRepositoryDialog);
            // Cloning and initialising a repository are left to their dialogs; opening one goes
            // through OnOpenRepository, so that version-control errors are shown to the user.
            OpenRepository = ReactiveCommand.Create(OnOpenRepository);
            CloseRepository = CreateCloseRepositoryCommand();
            ShowGitHistory = CreateShowHistoryCommand();

            // CheckoutBranch takes a GitBranch and returns the branch that ends up checked out.
            // CreateCheckoutCommand binds that result to ActiveBranch.
            CheckoutBranch = CreateCheckoutCommand();
            Branch = CreateAddBranchCommand();

            // Stash needs a profile and at least one changed file. Pop needs at least one stash
            // and no staged changes.
            Stash = CreateStashCommand();
            Pop = CreatePopStashCommand();

            // Push and Pull both need a profile, a remote and a branch that is not detached. Pull
            // additionally needs a tracked branch name.
            Push = CreatePushCommand();
            Pull = CreatePullCommand();

            // Ends in the active document's name, for example "Evmeto Runbook Studio -
            // MyRunbook". When no document is open, the pipeline below restores the plain title.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument.DisplayName)
                .Select(x => "Evmeto Runbook Studio - " + x)
                .BindTo(this, x => x.DisplayName)
                .DisposeWith(_cleanUp);

            // This pipeline covers the case where no document is active: each null ActiveDocument
            // puts the plain application title back.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .WhereNull()
                .Select(_ => "Evmeto Runbook Studio")
                .BindTo(this, x => x.DisplayName)
                .DisposeWith(_cleanUp);

            // When the user picks a branch that is not the head, a checkout starts. The Skip(1)
            // ignores the initial value, and a null or head branch is filtered out. When checkout
            // writes back a branch that reports IsHead, this filter stops it from starting another
            // checkout.
            this.WhenAnyValue(x => x.ActiveBranch)
                .Skip(1)
                .Where(x => x?.IsHead == false)
                .InvokeCommand(this, x => x.CheckoutBranch);

            // Persists panel widths to the user options so that they survive restarts. Only
            // changes after the first value are written.
            this.WhenAnyValue(x => x.PropertiesPanelWidth)
                .Skip(1) // skip the first event as it may occur during startup. Subsequent events may occur with intentional user-actions only.
                .BindTo(userOptions, x => x.PropertiesPanelWidth);

            this.WhenAnyValue(x => x.ResourcesPanelWidth)
                .Skip(1) // skip the first event as it may occur during startup. Subsequent events may occur with intentional user-actions only.
                .BindTo(userOptions, x => x.ResourcesPanelWidth);

            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .WhereNull()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ActivateTaskScreen(new DefaultDesignerViewModel(messageService)))
                .DisposeWith(_cleanUp);

            // Copies TeamService.ActiveProfile into ActiveProfile on the UI thread once 100 ms
            // pass with no further change, so a burst of changes sets only the last value.
            // Together with the earlier write-back to TeamService, RaiseAndSetIfChanged stops the
            // round trip once both sides hold the same profile.
            this.WhenAnyValue(x => x.TeamService.ActiveProfile)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                .BindTo(this, x => x.ActiveProfile)
                .DisposeWith(_cleanUp);
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        public IDisposable StatusBar { get; }

        /// <inheritdoc/>
        public AppMenu.IAccountMenuViewModel AccountMenu { get; }

        /// <inheritdoc/>
        public GitBranch ActiveBranch
        {
            get => _activeBranch;
            // ActiveBranch is set by the branch list refresh, by checkout results and by the view.
            // A change to a non-head branch triggers CheckoutBranch.
            set => this.RaiseAndSetIfChanged(ref _activeBranch, value);
        }

        /// <inheritdoc/>
        public IRunbookStudioScreen RightSidePane
        {
            get => _rightSidePane;
            // Only ActivateTaskScreen assigns RightSidePane, which keeps activation and
            // deactivation paired.
            private set => this.RaiseAndSetIfChanged(ref _rightSidePane, value);
        }

        /// <inheritdoc/>
        public GitRepository ActiveRepository
        {
            get => _activeRepository;
            // Setting ActiveRepository to a non-null value, after its first value, opens that
            // repository through OnRepositoryChanged.
            set => this.RaiseAndSetIfChanged(ref _activeRepository, value);
        }

        /// <inheritdoc/>
        public GitProfile ActiveProfile
        {
            get => _activeProfile;
            // After its first value, each change to ActiveProfile is written to
            // TeamService.ActiveProfile.
            set => this.RaiseAndSetIfChanged(ref _activeProfile, value);
        }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> AddGitProfile { get; }

        /// <inheritdoc/>
        public ReadOnlyObservableCollection<AutomationAccount> AutomationAccounts => _automationAccounts;

        /// <inheritdoc/>
        public IAzureService AzureService { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, DynamicData.Kernel.Optional<GitBranch>> Branch { get; }

        /// <inheritdoc/>
        public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

        /// <inheritdoc/>
        public ReactiveCommand<GitBranch, GitBranch> CheckoutBranch { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> CloneRepository { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Close { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> CloseAll { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> CloseRepository { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> ConnectAzure { get; }

        /// <inheritdoc/>
        public string ConnectionStatus => _connectionStatus.Value;

        /// <inheritdoc/>
        public IDialogService DialogService { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> DisconnectAzure { get; }

        /// <inheritdoc/>
        public override string DisplayName
        {
            get => _displayName;
            // DisplayName is rewritten by the title pipelines whenever the active document or its
            // name changes.
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }

        /// <inheritdoc/>
        public IDocumentManager DocumentManager { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Exit { get; }

        /// <inheritdoc/>
        public IFileService FileService { get; }

        /// <inheritdoc/>
        public bool HasChanges => _hasChanges.Value;

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> InitRepository { get; }

        /// <inheritdoc/>
        public bool IsGraphical
        {
            get => _isGraphical;
            // IsGraphical is set only by the ActiveDocument pipeline in the constructor.
            set => this.RaiseAndSetIfChanged(ref _isGraphical, value);
        }

        /// <inheritdoc/>
        public bool IsSignedIn => _signedIn.Value;

        /// <inheritdoc/>
        public bool IsVersionControlEnabled => _isVersionControlEnabled.Value;

        /// <inheritdoc/>
        public ILicenseService LicenseService { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewCertificate { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewConnection { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewCredential { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewGraphPowerShellRunbook { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewGraphPowerShellWorkflowRunbook { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewPowerShellRunbook { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewPowerShellWorkflowRunbook { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewPython2Runbook { get; }

        /// <inheritdoc/>
        public object NewRunbookMenu { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewSchedule { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> NewVariable { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Open { get; }

        /// <inheritdoc/>
        public object OpenMenu { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> OpenRepository { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Options { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Pop { get; }

        /// <inheritdoc/>
        public AppMenu.IProductInformationViewModel ProductInformation { get; }

        /// <inheritdoc/>
        public ReadOnlyObservableCollection<GitProfile> Profiles => _gitProfiles;

        /// <inheritdoc/>
        public double PropertiesPanelWidth
        {
            get => _propertiesPanelWidth;
            // After the first value, each width set here is copied into
            // UserOptions.PropertiesPanelWidth.
            set => this.RaiseAndSetIfChanged(ref _propertiesPanelWidth, value);
        }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Pull { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Push { get; }

        /// <inheritdoc/>
        public int RemoteCount => _remoteCount.Value;

        /// <inheritdoc/>
        public double ResourcesPanelWidth
        {
            get => _resourcesPanelWidth;
            // After the first value, each width set here is copied into
            // UserOptions.ResourcesPanelWidth.
            set => this.RaiseAndSetIfChanged(ref _resourcesPanelWidth, value);
        }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Save { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> SaveAs { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> SaveAll { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> ShowGitHistory { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> SmartConnections { get; }

        /// <inheritdoc/>
        public ReactiveCommand<Unit, Unit> Stash { get; }

        /// <inheritdoc/>
        public int StashCount => _stashCount.Value;

        /// <inheritdoc/>
        public ReadOnlyObservableCollection<Subscription> Subscriptions => _subscriptions;

        /// <inheritdoc/>
        public AppMenu.ITeamMenuViewModel TeamMenu { get; }

        /// <inheritdoc/>
        public ReadOnlyObservableCollection<GitRepository> TeamRepositories => _repositories;

        /// <inheritdoc/>
        public ITeamService TeamService { get; }

        /// <inheritdoc/>
        public IUserOptions UserOptions { get; }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Disposes everything added to _cleanUp. CompositeDisposable ignores a second Dispose,
            // and anything added to it afterwards is disposed immediately.
            _cleanUp.Dispose();
        }

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public void ActivateTaskScreen(IRunbookStudioScreen viewModel)
        {
            // Passing the pane that is already shown does nothing, so it is not deactivated and
            // reactivated.
            if (RightSidePane == viewModel)
            {
                return;
            }

            // The old pane is deactivated before the new one is activated, and the property is
            // assigned last, so the view switches only to a pane that is already active. Passing
            // null deactivates the current pane and leaves the right side empty.
            RightSidePane?.Deactivate(true);

            viewModel?.Activate();

            RightSidePane = viewModel;

            // Clear selection when activating the "Runbook" pane.
            if (viewModel?.DisplayName.Equals("Runbook", StringComparison.Ordinal) == true &&
                DocumentManager.ActiveDocument is IGraphicalRunbookViewModel graphicalRunbook)
            {
                // The pane is matched by its DisplayName compared ordinally, so only the exact
                // text "Runbook" clears the graphical selection. A pane titled "runbook" would not
                // clear it.
                graphicalRunbook.ClearSelection();
            }
        }

        #endregion

        #region RunbookStudioViewModel Override

        /// <inheritdoc/>
        public string BusyStatus
        {
            get => _busyStatus;
            set => this.RaiseAndSetIfChanged(ref _busyStatus, value);
        }

        /// <inheritdoc/>
        public ReadOnlyObservableCollection<IDocumentViewModel> Documents => _documents;

        /// <inheritdoc/>
        public bool IsBusy
        {
            get => _isBusy;
            set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        /// <inheritdoc/>
        public IExplorerViewModel LeftSidePane { get; }

        /// <inheritdoc/>
        public void ActivateMergeConflictPane()
        {
            // The three Activate methods only forward to the explorer pane created in the
            // constructor.
            LeftSidePane.ShowMergeConflictsPane();
        }

        /// <inheritdoc/>
        public void ActivateFileChangesPane()
        {
            LeftSidePane.ShowFileChangesPane();
        }

        /// <inheritdoc/>
        public void ActivateActiveRepositoryPane()
        {
            LeftSidePane.ShowActiveRepositoryPane();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns a predicate for DynamicData's dynamic Filter. With a null subscription, only
        /// accounts whose ParentId is null match, and excluded accounts never match.
        /// </summary>
        private static Func<AutomationAccount, bool> BuildAutomationAccountFilter(Subscription subscription)
        {
            return automationAccount => automationAccount.ParentId == subscription?.Id &&
                                        !automationAccount.IsExcludedFromSynchronization;
        }

        private ReactiveCommand<Unit, DynamicData.Kernel.Optional<GitBranch>> CreateAddBranchCommand()
        {
            // Adding a branch is enabled only while TeamService has an active repository. The
            // dialog receives the current head branch, and whatever it returns becomes the
            // command's result.
            var isActive = this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                               .ObserveOn(RxApp.MainThreadScheduler)
                               .SelectNotNull();

            return ReactiveCommand.Create(() => DialogService.ShowAddBranchDialog(TeamService.Branches.Head), isActive)
                                  .DisposeWith(_cleanUp);
        }

        private ReactiveCommand<GitBranch, GitBranch> CreateCheckoutCommand()
        {
            // A null branch fails the Ensure check outside the try block, so it is not turned into
            // an error message like checkout failures are.
            var checkoutCommand = ReactiveCommand.Create<GitBranch, GitBranch>(branch =>
            {
                Ensure.Any.IsNotNull(branch, nameof(branch));

                try
                {
                    return TeamService.Branches.Checkout(branch);
                }
                catch (Exception e)
                {
                    // On failure the error is shown and the current head is returned. The
                    // ActiveBranch binding then snaps the selection back to the branch that is
                    // actually checked out.
                    ShowError(e.Message);
                    return TeamService.Branches.Head;
                }
            });

            // Every execution result is assigned to ActiveBranch, which keeps the branch selector
            // in step with the real checkout.
            checkoutCommand.BindTo(this, x => x.ActiveBranch);

            return checkoutCommand.DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreateCloseRepositoryCommand()
        {
            // Closing a repository is enabled only while TeamService reports an active repository.
            var hasActiveRepository = this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                          .ObserveOn(RxApp.MainThreadScheduler)
                          .SelectNotNull();

            return ReactiveCommand.Create(() =>
                    {
                        TeamService.CloseRepository();
                    }, hasActiveRepository)
                .DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreatePopStashCommand()
        {
            // Pop is enabled only with at least one stash and no staged changes. For example, 2
            // stashes and 0 staged files enables it, while 2 stashes and 1 staged file disables
            // it.
            var hasStashes = TeamService.Stashes.WhenAnyValue(x => x.ItemCount)
                                 .Select(x => x != 0);

            var hasStagedChanges = TeamService.Changes.WhenAnyValue(x => x.StagedCount)
                                       .Select(x => x != 0);

            var canExecute = Observable.CombineLatest(hasStashes, hasStagedChanges, (x, y) => x && !y);

            // Called without an argument, PopStashAsync pops the stash at index 0.
            return ReactiveCommand.CreateFromTask(() => PopStashAsync(), canExecute)
                                  .DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreatePullCommand()
        {
            // Pull needs an active profile, at least one remote, an active branch with a non-empty
            // tracked branch name, and a branch that is not detached.
            var profileSelected = this.WhenAnyValue(x => x.ActiveProfile)
                                      .SelectNotNull();

            var hasRemote = this.WhenAnyValue(x => x.RemoteCount)
                                .SelectNotZero();

            var branchSelected = this.WhenAnyValue(x => x.ActiveBranch)
                                     .SelectNotNull();

            var trackingBranchExists = this.WhenAnyValue(x => x.ActiveBranch.TrackedBranchCanonicalName)
                                           .SelectNotNullOrEmpty();

            var isDetached = this.WhenAnyValue(x => x.ActiveBranch.IsDetached);

            // CombineLatest waits until all five inputs have emitted. For example, with a profile,
            // 1 remote and a branch tracking "refs/remotes/origin/main" that is not detached, the
            // result is true. If IsDetached becomes true, Pull is disabled.
            var canExecute = Observable.CombineLatest(profileSelected, hasRemote, branchSelected, trackingBranchExists, isDetached, (a, b, c, d, e) => a & b & c & d && !e);

            return ReactiveCommand.CreateFromTask(OnPull, canExecute)
                                  .DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreatePushCommand()
        {
            // Push has the same conditions as Pull except for the tracked branch, because OnPush
            // offers to set an upstream branch when none exists.
            var profileSelected = this.WhenAnyValue(x => x.ActiveProfile)
                .SelectNotNull();

            var hasRemote = this.WhenAnyValue(x => x.RemoteCount)
                .Select(x => x != 0);

            var branchSelected = this.WhenAnyValue(x => x.ActiveBranch)
                .SelectNotNull();

            var isDetached = this.WhenAnyValue(x => x.ActiveBranch.IsDetached);

            var canExecute = Observable.CombineLatest(profileSelected, hasRemote, branchSelected, isDetached, (a, b, c, d) => a & b & c && !d);

            return ReactiveCommand.CreateFromTask(OnPush, canExecute).DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreateSaveCommand()
        {
            // Save is enabled only when a document is active and that document reports unsaved
            // changes.
            var documentSelected = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                               .SelectNotNull();

            var documentChanged = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument.IsChanged);

            var canExecute = Observable.CombineLatest(documentSelected, documentChanged, (isActive, isChanged) => isActive && isChanged);

            return ReactiveCommand.Create(() =>
            {
                // The null check covers the case where the active document is cleared after the
                // command became enabled; it throws a RunbookStudioException instead of passing
                // null to Save.
                var document = DocumentManager.ActiveDocument ?? throw NoDocumentSelectedException();

                DocumentManager.Save(document);
            }, canExecute).DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreateCloseCommand()
        {
            var isActive = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                               .SelectNotNull();

            return ReactiveCommand.Create(() =>
            {
                // Close hands the active document to TryClose. An empty selection throws the same
                // exception as Save.
                var document = DocumentManager.ActiveDocument ?? throw NoDocumentSelectedException();

                DocumentManager.TryClose(document);
            }, isActive).DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreateSaveAsCommand()
        {
            var isActive = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                                  .SelectNotNull();

            return ReactiveCommand.Create(() =>
            {
                // SaveAs works on the active document whether or not it has changes; only an open
                // document is required.
                var document = DocumentManager.ActiveDocument ?? throw NoDocumentSelectedException();

                DocumentManager.SaveAs(document);
            }, isActive).DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreateShowHistoryCommand()
        {
            // Git history is available whenever TeamService has an active repository.
            var isActive = this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                               .SelectNotNull();

            return ReactiveCommand.Create(DialogService.Team.ShowHistoryDialog, isActive)
                                  .DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreateSignOutCommand()
        {
            // Sign-out is enabled exactly while AzureService reports being signed in.
            var isSignedIn = this.WhenAnyValue(x => x.AzureService.IsSignedIn);

            return ReactiveCommand.Create(() =>
            {
                AzureService.DisconnectFromAzure();
            }, isSignedIn).DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Signs in to Azure; enabled only while signed out. A failed sign-in is shown as an
        /// error.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateSignInCommand()
        {
            var isSignedOut = this.WhenAnyValue(x => x.AzureService.IsSignedIn).Select(x => !x);

            var command = ReactiveCommand.CreateFromTask(() => AzureService.ConnectToAzure(), isSignedOut).DisposeWith(_cleanUp);
            // Exceptions from ConnectToAzure surface through ThrownExceptions. This subscription
            // shows them with a prefix instead of leaving them to ReactiveUI's default exception
            // handler.
            command.ThrownExceptions.Subscribe(ShowSignInError).DisposeWith(_cleanUp);
            return command;
        }

        private ReactiveCommand<Unit, Unit> CreateStashCommand()
        {
            var profileSelected = this.WhenAnyValue(x => x.ActiveProfile)
                .SelectNotNull();

            // Uses the same changed-file count as HasChanges, so Stash is enabled from 1 altered
            // file upward, provided a profile is selected.
            var hasChanges = TeamService.Changes.Connect(x => x.Status != GitFileStatus.Unaltered)
                                        .ForAggregation()
                                        .Count()
                                        .SelectNotZero();

            var canStash = Observable.CombineLatest(profileSelected, hasChanges, (x, y) => x && y)
                                     .ObserveOnMainThread();

            return ReactiveCommand.Create(() =>
            {
                // Stashing is refused while any tracked runbook has unsaved edits; the user is
                // told to save first and nothing else happens.
                if (DocumentManager.GetTrackedDocuments().Any(x => x.IsChanged))
                {
                    ShowInfo("You must save your runbooks before creating a stash.");
                    return;
                }

                // The dialog returns an Optional. With no value, nothing was created and no status
                // message is shown.
                var stash = DialogService.ShowAddStashDialog();

                if (stash.HasValue)
                {
                    ShowStatusMessage("Created stash " + stash.Value.CanonicalName);
                }
            }, canStash).DisposeWith(_cleanUp);
        }

        /// <summary>
        /// These are methods rather than shared instances so they can be passed as factories, as
        /// ValueOrThrow does in PopStashAsync, and each throw gets a new exception.
        /// </summary>
        private static Exception NoBranchSelectedException()
        {
            return new VersionControlException("You must select a branch first.");
        }

        private static Exception NoDocumentSelectedException()
        {
            return new RunbookStudioException("No runbooks are open");
        }

        private static Exception NoStashesException()
        {
            return new VersionControlException("Could not find stash with index 0.");
        }

        private void OnAddGitProfile()
        {
            // A cancelled dialog returns no value and changes nothing. Otherwise selection waits
            // until the new profile appears in TeamService.Profiles.
            var profile = DialogService.ShowAddOrUpdateGitProfileDialog();

            if (!profile.HasValue)
            {
                return;
            }

            SelectProfileWhenLoaded(profile.Value);
        }

        private void OnExit()
        {
            // CloseAllDocuments may leave documents open. The window closes only if the document
            // count has dropped to 0 afterwards.
            DocumentManager.CloseAllDocuments();

            if (DocumentManager.Documents.Count == 0)
            {
                Application.Current.MainWindow?.Close();
            }
        }

        private void OnNewCertificateAsset()
        {
            // Each asset handler passes the active automation account to its dialog; the commands
            // are only enabled while that account is not null.
            DialogService.ShowAddOrUpdateCertificateAssetDialog(AzureService.ActiveAutomationAccount);
        }

        private void OnNewConnectionAsset()
        {
            DialogService.ShowAddOrUpdateConnectionAssetDialog(AzureService.ActiveAutomationAccount);
        }

        private void OnNewCredentialAsset()
        {
            DialogService.ShowAddOrUpdateCredentialAssetDialog(AzureService.ActiveAutomationAccount);
        }

        private void OnNewScheduleAsset()
        {
            DialogService.ShowAddScheduleAssetDialog(AzureService.ActiveAutomationAccount);
        }

        private void OnNewVariableAsset()
        {
            DialogService.ShowAddOrUpdateVariableAssetDialog(AzureService.ActiveAutomationAccount);
        }

        private void OnOpenRepository()
        {
            try
            {
                // An empty or null folder path, for example from a cancelled dialog, opens
                // nothing. Only VersionControlException is caught and shown; other exceptions
                // propagate to the command.
                var path = DialogService.ShowOpenFolderDialog();

                if (path.IsNotNullOrEmpty())
                {
                    TeamService.OpenRepository(path);
                }
            }
            catch (VersionControlException e)
            {
                ShowError(e.Message);
            }
        }

        private async Task OnPull()
        {
            try
            {
                // A missing head branch raises a VersionControlException, which the catch below
                // shows as an error.
                var branch = TeamService.Branches.Head ?? throw NoBranchSelectedException();

                var pullResult = await TeamService.PullAsync();

                // Merge statuses not listed here fall through without a message or a reload.
                switch (pullResult.Status)
                {
                    case GitMergeStatus.Conflicts:
                        ShowWarning($"There were conflicts merging {branch.TrackedBranchFriendlyName} into {branch} that must be resolved manually.");
                        return;

                    case GitMergeStatus.UpToDate:
                        ShowStatusMessage("Already up to date.");
                        return;

                    case GitMergeStatus.FastForward:
                    case GitMergeStatus.NonFastForward:
                        ShowStatusMessage("Pulled successfully");
                        // Tracked documents are reloaded only after a fast-forward or
                        // non-fast-forward merge, so open runbooks show the pulled content. A
                        // conflict leaves them untouched.
                        await DocumentManager.ReloadAllTrackedDocumentsAsync();
                        return;
                }
            }
            catch (VersionControlException e)
            {
                ShowError(e.Message);
            }
        }

        private async Task OnPush()
        {
            try
            {
                var branch = TeamService.Branches.Head ?? throw NoBranchSelectedException();

                var trackingBranchName = branch.TrackedBranchCanonicalName;
                // The branch counts as untracked when its tracked name is empty or that name no
                // longer resolves through Lookup. Either way the user is asked to choose an
                // upstream branch.
                var noTrackingBranch = trackingBranchName.IsNullOrEmpty() || !TeamService.Branches.Lookup(trackingBranchName).HasValue;

                if (noTrackingBranch)
                {
                    var setUpstreamResult = SetUpstreamBranch(branch);

                    // A null result means the upstream dialog gave no branch, so the push is
                    // abandoned. Otherwise the returned branch, now with an upstream, is pushed.
                    if (setUpstreamResult == null)
                    {
                        return;
                    }

                    branch = setUpstreamResult;
                }

                // BehindBy above 0 (for example 3) means the remote has commits this branch lacks.
                // Instead of pushing, the force-push dialog is opened and the method returns.
                if (branch.BehindBy > 0)
                {
                    DialogService.Team.ShowForcePushDialog(branch);
                    return;
                }

                // The busy overlay is disposed by the using block, so it goes away even when
                // PushAsync throws.
                using (ShowBusyOverlay($"Pushing {branch} to {branch.RemoteName}"))
                {
                    await TeamService.PushAsync(branch);
                    ShowStatusMessage($"Pushed {branch} successfully.");
                }
            }
            catch (VersionControlException e)
            {
                ShowError(e.Message);
            }
        }

        private void OnRepositoryChanged()
        {
            // A null repository, for example after closing one, opens nothing.
            if (ActiveRepository == null)
            {
                return;
            }

            try
            {
                // Opens the selected repository in TeamService; a VersionControlException is shown
                // and leaves the selection as it was.
                TeamService.OpenRepository(ActiveRepository);
            }
            catch (VersionControlException e)
            {
                ShowError(e.Message);
            }
        }

        private void OnSmartConnections()
        {
            if (DocumentManager.ActiveDocument is IGraphicalRunbookViewModel graphicalRunbook)
            {
                // Any selection in the graphical runbook is cleared before the Smart Connections
                // dialog opens.
                graphicalRunbook.SelectedElements = Array.Empty<object>();
            }

            DialogService.ShowSmartConnectionsDialog();
        }

        private void SelectProfileWhenLoaded(GitProfile profile)
        {
            // Watch emits for the profile's key now and on every later change, and each emission
            // sets ActiveProfile. The watch stays active until SelectProfileWhenLoaded is called
            // again.
            _profileSelector.Disposable = TeamService.Profiles
                                                    .Watch(profile.ProfileName)
                                                    .ObserveOn(RxApp.MainThreadScheduler)
                                                    .Subscribe(change =>
                                                    {
                                                        ActiveProfile = change.Current;
                                                    });
        }

        private async Task PopStashAsync(GitStash stash = null)
        {
            try
            {
                // When no stash is given, index 0 is looked up, and a missing entry throws the
                // "Could not find stash" exception.
                stash = stash ?? TeamService.Stashes.Lookup(0).ValueOrThrow(NoStashesException);

                TeamService.Stashes.Pop(stash);

                // Open tracked documents are reloaded after the pop so they show the restored
                // files. The status message is shown only after the reload finishes.
                await DocumentManager.ReloadAllTrackedDocumentsAsync();

                ShowStatusMessage("Popped stash " + stash.CanonicalName);
            }
            catch (RunbookStudioException e)
            {
                ShowError(e);
            }
        }

        private void ShowSignInError(Exception e)
        {
            // Prefixes the exception text, for example "Failed to connect to Azure. " followed by
            // the message.
            ShowError("Failed to connect to Azure. " + e.Message);
        }

        private GitBranch SetUpstreamBranch(GitBranch branch)
        {
            // ValueOrDefault turns an empty Optional into null, which OnPush treats as the user
            // giving no upstream branch.
            return DialogService.Team.ShowSetUpstreamBranchDialog(branch).ValueOrDefault();
        }

        #endregion
    }
}
