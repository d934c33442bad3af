/*
 * Feeds a status bar with live values taken from the document, sign-in, license, message and
 * source-control services. The constructor turns each watched service property, or pair of
 * properties, into an observable, optionally reshapes it, and exposes it as a read-only property
 * whose change notification is raised on the main thread scheduler. Every subscription is added to
 * one CompositeDisposable, so a single Dispose call stops all of them.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public sealed class StatusBarViewModel : ReactiveObject, IDisposable
    {
        private readonly ObservableAsPropertyHelper<IDocumentViewModel> _activeDocument;
        private readonly IDocumentManager _documentManager;
        private readonly ILicenseService _licenseService;
        private readonly IMessageService _messageService;
        private readonly ITenantService _tenantService;
        private readonly IAzureService _azureService;
        private readonly ITeamService _teamService;
        private readonly ObservableAsPropertyHelper<string> _connectionStatus;
        private readonly ObservableAsPropertyHelper<string> _statusMessage;
        private readonly ObservableAsPropertyHelper<bool> _signedIn;
        private readonly ObservableAsPropertyHelper<GitRepository> _repository;
        private readonly ObservableAsPropertyHelper<string> _branch;
        private readonly ObservableAsPropertyHelper<int> _changeCount;
        private readonly ObservableAsPropertyHelper<int?> _aheadCount;
        private readonly ObservableAsPropertyHelper<AppLicenseStatus> _appLicenseStatus;
        private readonly CompositeDisposable _cleanUp;

        public StatusBarViewModel(
            IAzureService azureService,
            IDocumentManager documentManager,
            ILicenseService licenseService,
            IMessageService messageService,
            ITenantService tenantService,
            ITeamService teamService)
        {
            // Each service must be non-null before any observable is built, because the
            // WhenAnyValue chains below dereference these fields.
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _tenantService = Ensure.Any.IsNotNull(tenantService, nameof(tenantService));

            // Created before the subscriptions so that each ToProperty result can be attached with
            // DisposeWith.
            _cleanUp = new CompositeDisposable();

            // WhenAnyValue follows the property path through the service and emits its current
            // value, then emits again on each change notification along the path. ToProperty
            // caches the latest value for ActiveDocument and raises PropertyChanged on the UI
            // thread.
            _activeDocument = this
                .WhenAnyValue(x => x._documentManager.ActiveDocument)
                .ToProperty(this, x => x.ActiveDocument, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _signedIn = this
                .WhenAnyValue(x => x._azureService.IsSignedIn)
                .ToProperty(this, x => x.IsSignedIn, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // Combines two sources, so the text is rebuilt when either the sign-in flag or the
            // active tenant changes.
            _connectionStatus = this
                .WhenAnyValue(x => x._azureService.IsSignedIn, x => x._azureService.Tenants.ActiveTenant)
                .Select(x => FormatConnectionStatus(x.Item1, x.Item2))
                .ToProperty(this, x => x.ConnectionStatus, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _appLicenseStatus = this
                .WhenAnyValue(x => x._licenseService.AppLicenseStatus)
                .ToProperty(this, x => x.AppLicenseStatus, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _statusMessage = this
                .WhenAnyValue(x => x._messageService.StatusMessage)
                .ToProperty(this, x => x.StatusMessage, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _repository = this
                .WhenAnyValue(x => x._teamService.ActiveRepository)
                .ToProperty(this, x => x.Repository, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // A null Head yields an empty branch name instead of null, keeping the branch text
            // non-null.
            _branch = this
                .WhenAnyValue(x => x._teamService.Branches.Head)
                .Select(x => x?.FriendlyName ?? string.Empty)
                .ToProperty(this, x => x.Branch, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _aheadCount = this
                .WhenAnyValue(x => x._teamService.Branches.Head.AheadBy)
                .ToProperty(this, x => x.AheadCount, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // Shows the total of unstaged and staged changes. For example, 3 unstaged and 2 staged
            // give 5, and a change to either count recomputes the sum.
            _changeCount = this
                .WhenAnyValue(x => x._teamService.Changes.UnstagedCount, x => x._teamService.Changes.StagedCount)
                .Select(x => x.Item1 + x.Item2)
                .ToProperty(this, x => x.ChangeCount, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);
        }

        public AppLicenseStatus AppLicenseStatus => _appLicenseStatus.Value;

        /// <summary>
        /// Builds the connection text from the sign-in flag and the tenant's string form. Signed in
        /// gives "Connected to" plus the tenant; signed out with a tenant gives "Disconnected from"
        /// plus the tenant; signed out with no tenant gives just "Disconnected".
        /// </summary>
        private static string FormatConnectionStatus(bool isConnected, Tenant activeTenant)
        {
            if (isConnected)
            {
                return $"Connected to {activeTenant}";
            }

            return activeTenant != null ? $"Disconnected from {activeTenant}" : "Disconnected";
        }

        /// <summary>
        /// Each of these getters returns the value last pushed by its helper, so none of them
        /// queries the services directly.
        /// </summary>
        public int? AheadCount => _aheadCount.Value;
        public GitRepository Repository => _repository.Value;
        public string Branch => _branch.Value;
        public int ChangeCount => _changeCount.Value;
        public IDocumentViewModel ActiveDocument => _activeDocument.Value;
        public string ConnectionStatus => _connectionStatus.Value;
        public bool IsSignedIn => _signedIn.Value;
        public string StatusMessage => _statusMessage.Value;

        /// <summary>
        /// Disposing ends every subscription created in the constructor, after which the properties
        /// stop following the services.
        /// </summary>
        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
