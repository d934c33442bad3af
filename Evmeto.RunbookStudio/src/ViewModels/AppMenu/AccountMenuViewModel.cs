using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    /// <summary>
    /// Tenant picker in the account menu; it keeps the chosen tenant in step with the Azure
    /// service.
    /// </summary>
    public sealed class AccountMenuViewModel : ReactiveObject, IAccountMenuViewModel
    {
        private readonly ReadOnlyObservableCollection<Tenant> _tenants;
        private readonly ObservableAsPropertyHelper<bool> _isConnected;
        private readonly System.IDisposable _cleanUp;

        private Tenant _activeTenant;

        public AccountMenuViewModel(
            IDialogService dialogService,
            IAzureService azureService)
        {
            Ensure.Any.IsNotNull(azureService, nameof(azureService));
            EnsureArg.IsNotNull(dialogService, nameof(dialogService));

            ManageTenants = ReactiveCommand.Create(dialogService.ShowTenantsDialog);

            var disposeTenants =
                azureService.Tenants.Connect()
                    .Sort(SortExpressionComparer<Tenant>.Ascending(x => x.Name))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _tenants)
                    .ToCollection()
                    .Subscribe(x =>
                    {
                        // Fallback on the first tenant in the list
                        ActiveTenant = azureService.Tenants.ActiveTenant ?? x.FirstOrDefault();
                    });

            // IsConnected follows the service's sign-in state and is disposed with the other
            // subscriptions.
            _isConnected =
                azureService.WhenAnyValue(x => x.IsSignedIn)
                    .ToProperty(this, x => x.IsConnected);

            // Update the selected tenant in the Azure service when the active tenant is changed
            // Skip the first 2 changes - one is the new value, the second is the new value set again after signing in
            // Null values are skipped to avoid setting the active tenant to null when signing out or choosing a new tenant
            this.WhenAnyValue(x => x.ActiveTenant)
                .Skip(2)
                .Where(x => x != null)
                .BindTo(azureService.Tenants, x => x.ActiveTenant);

            _cleanUp = new CompositeDisposable(disposeTenants, _isConnected);
        }

        public bool IsConnected => _isConnected.Value;

        public ICommand ManageTenants { get; }

        public Tenant ActiveTenant
        {
            get
            {
                return _activeTenant;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _activeTenant, value);
            }
        }

        public ReadOnlyObservableCollection<Tenant> Tenants => _tenants;

        public void Dispose()
        {
            _cleanUp.Dispose();
        }
    }
}
