/*
 * Backs a dialog that exports stored connections to a zip file with the entered password, either
 * every connection or only those of one chosen tenant. The constructor subscribes to the tenant
 * service's live tenant list, keeps a name-sorted copy bound on the UI thread, and reselects a
 * tenant each time the list changes. A browse command fills the file path from a save dialog.
 * Validation runs the shared static validator against this instance, and saving runs the chosen
 * export on a worker thread. Disposal ends the tenant subscription.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using FluentValidation.Results;
using Tenant = Evmeto.RunbookStudio.Models.Tenant;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ExportSmartConnectionsViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// Dialog filter in description|pattern pairs: two entries, zip files first and then all
        /// files.
        /// </summary>
        private const string FileFilter = "Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";

        /// <summary>
        /// One validator instance is shared by every dialog; it validates the whole view model
        /// passed to it.
        /// </summary>
        [SuppressMessage("Meziantou.Analyzer", "MA0048:File name must match type name", Justification = "No other validators in this assembly")]
        private static readonly ExportSmartConnectionsValidator Validator = new ExportSmartConnectionsValidator();

        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Holds the tenant subscription; disposing it stops further updates to Tenants and Tenant.
        /// </summary>
        private readonly IDisposable _cleanUp;

        /// <summary>
        /// Assigned by Bind in the constructor and then kept in step with the service, sorted by
        /// Name.
        /// </summary>
        private readonly ReadOnlyObservableCollection<Tenant> _tenants;

        private SecureString _confirmPassword;

        private bool _exportAllConnections;

        private string _filePath = string.Empty;

        private SecureString _password;

        private Tenant _tenant;

        public ExportSmartConnectionsViewModel(IConnectionService connectionService,
                                               IDialogService dialogService,
                                               IMessageService messageService,
                                               ITenantService tenantService) : base(messageService)
        {
            _connectionService = Ensure.Any.IsNotNull(connectionService, nameof(connectionService));
            Ensure.Any.IsNotNull(tenantService, nameof(tenantService));
            Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            // Sort orders tenants by name, ObserveOn moves changes to the UI thread before Bind
            // writes them into _tenants, and ToCollection then emits the full sorted list after
            // each change.
            _cleanUp = tenantService
                      .Connect()
                      .Sort(SortExpressionComparer<Tenant>.Ascending(x => x.Name))
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Bind(out _tenants)
                      .ToCollection()
                      .Subscribe(x =>
                                 {
                                     // The service's active tenant wins; otherwise the first
                                     // tenant by name is taken, or null if the list is empty. This
                                     // runs on every list change, so a tenant the user picked is
                                     // replaced whenever the list changes.
                                     Tenant = tenantService.ActiveTenant ?? x.FirstOrDefault();
                                 });

            BrowseFilePath = ReactiveCommand.Create(() =>
                                                    {
                                                        // The dialog opens at the current path with .zip as
                                                        // default extension; a null or empty result means it
                                                        // was cancelled, and FilePath then keeps its value.
                                                        var result = dialogService.ShowSaveFileDialog(FilePath, FileFilter, ".zip");
                                                        if (result.IsNotNullOrEmpty())
                                                        {
                                                            FilePath = result;
                                                        }
                                                    });
        }

        public ICommand BrowseFilePath { get; }

        public SecureString ConfirmPassword
        {
            get => _confirmPassword;
            set => this.RaiseAndSetIfChanged(ref _confirmPassword, value);
        }

        public bool ExportAllConnections
        {
            get => _exportAllConnections;
            set => this.RaiseAndSetIfChanged(ref _exportAllConnections, value);
        }

        public string FilePath
        {
            get => _filePath;
            set => this.RaiseAndSetIfChanged(ref _filePath, value);
        }

        public SecureString Password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }

        public Tenant Tenant
        {
            get => _tenant;
            set => this.RaiseAndSetIfChanged(ref _tenant, value);
        }

        /// <summary>
        /// Exposes the bound collection through its ReadOnlyCollection base type.
        /// </summary>
        public ReadOnlyCollection<Tenant> Tenants => _tenants;

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
        }

        protected override async Task<bool?> DoSave()
        {
            // The flag picks the overload: without a tenant for all connections, or with the
            // selected Tenant.
            if (_exportAllConnections)
            {
                // Task.Run keeps the export off the UI thread; ConfigureAwait(true) resumes on the
                // captured context so the caller continues on the UI thread.
                await Task.Run(() => _connectionService.ExportConnections(FilePath,
                                                                          Password))
                          .ConfigureAwait(true);
            }
            else
            {
                await Task.Run(() => _connectionService.ExportConnections(Tenant,
                                                                          FilePath,
                                                                          Password))
                          .ConfigureAwait(true);
            }

            // Reached only when the export finished without throwing.
            return true;
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            // Runs the shared validator on this instance's current FilePath, Password, Tenant and
            // other properties.
            return await Validator.ValidateAsync(this);
        }
    }
}
