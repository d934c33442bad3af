/*
 * Backs the tenant management dialog. It lists the tenant service's tenants sorted by name and
 * offers commands to add, edit, delete, export and import tenant registrations. Edit and delete
 * need a selection and are blocked for the active tenant while signed in to Azure, and import
 * depends on the sign-in state. Add, edit and import open further dialogs through the dialog
 * service, while delete and export act on the tenant service directly. Failures from delete,
 * export and import are passed to ShowError.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using EnsureThat;
using System.Collections.ObjectModel;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class TenantsViewModel : DialogWindowBase
    {
        private readonly ReadOnlyObservableCollection<TenantViewModel> _tenants;
        private readonly ITenantService _tenantService;
        private readonly IDialogService _dialogService;
        private readonly IAzureService _azureService;
        private readonly IDisposable _cleanUp;

        private TenantViewModel _selectedItem;

        public TenantsViewModel(IAzureService azureService,
                                IDialogService dialogService,
                                IMessageService messageService,
                                ITenantService tenantService)
        : base(messageService)
        {
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            _tenantService = EnsureArg.IsNotNull(tenantService, nameof(tenantService));
            _dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));

            // Sorting by name comes before the keys are dropped, so the wrapped TenantViewModels
            // are bound on the main thread in name order.
            var tenantList = tenantService.Connect()
                .Sort(SortExpressionComparer<Models.Tenant>.Ascending(x => x.Name))
                .RemoveKey()
                .Transform(x => new TenantViewModel(x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _tenants)
                .Subscribe();

            Create = ReactiveCommand.Create(OnAddTenant);

            // Evaluated each time SelectedItem changes. Example: while signed in with tenant A
            // active, selecting A disables Update and Delete and selecting B enables them. While
            // signed out, any non-null selection enables them.
            var canUpdateDelete = this.WhenAnyValue(x => x.SelectedItem)
                                      .Select(x => { return x != null && (!azureService.IsSignedIn || (x.Model != _tenantService.ActiveTenant)); });

            Update = ReactiveCommand.Create(OnUpdateTenant, canUpdateDelete);

            Delete = ReactiveCommand.Create(OnDeleteTenant, canUpdateDelete);
            // Subscribing to ThrownExceptions shows the error to the user instead of passing it to
            // ReactiveUI's default exception handler.
            Delete.ThrownExceptions.Subscribe(ShowError);

            Export = ReactiveCommand.Create(OnExport);
            Export.ThrownExceptions.Subscribe(ShowError);

            // Reads IsSignedIn through this view model's private service field, and canImport is
            // derived from it by SelectInverse.
            var canImport = this.WhenAnyValue(x => x._azureService.IsSignedIn).SelectInverse();

            Import = ReactiveCommand.Create(OnImport, canImport);
            Import.ThrownExceptions.Subscribe(ShowError);

            // Disposing tears down the tenant list subscription and the Import command.
            _cleanUp = new CompositeDisposable(tenantList, Import);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Create { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Update { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Export { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Import { get; }

        public TenantViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedItem, value);
            }
        }

        public ReadOnlyObservableCollection<TenantViewModel> Tenants => _tenants;

        private void OnDeleteTenant()
        {
            // Asks for confirmation because, as the message states, removing the registration also
            // removes its Smart Connections.
            string message = $"Are you sure you want to delete the tenant registration '{SelectedItem.Name}? All of the Smart Connections associated with this tenant will also be removed.";
            var result = ShowYesOrNo(message);

            // Any answer other than Yes leaves the tenant untouched.
            if (result == MessageBoxResult.Yes)
            {
                _tenantService.Delete(SelectedItem.Model);
            }
        }

        private void OnAddTenant()
        {
            // Add and update share one dialog. Here it gets no tenant, while OnUpdateTenant passes
            // the selected one.
            _dialogService.ShowAddOrUpdateTenantDialog(null);
        }

        private void OnUpdateTenant()
        {
            // SelectedItem is non-null here because canUpdateDelete disables Update when nothing
            // is selected.
            _dialogService.ShowAddOrUpdateTenantDialog(SelectedItem.Model);
        }

        private void OnExport()
        {
            string fileName = _dialogService.ShowSaveFileDialog(null, "JSON Files (*.json)|*.json|All Files (*.*)|*.*", ".json");

            // A null or empty file name skips the save entirely.
            if (!string.IsNullOrEmpty(fileName))
            {
                _tenantService.SaveToFile(fileName);
            }
        }

        private void OnImport()
        {
            _dialogService.ShowImportTenantsDialog();
        }

        protected override void Dispose(bool disposing)
        {
            // The subscriptions are released before the base class disposes.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
