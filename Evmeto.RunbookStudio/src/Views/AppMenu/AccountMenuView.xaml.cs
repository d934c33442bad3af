/*
 * Connects the account menu control to its view model. A dependency property holds the view model
 * and is filled from any new data context. On activation, the connection state switches between
 * the connected and disconnected panels. The tenant list and the active tenant drive the tenant
 * selector, which can only be changed while disconnected.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AccountMenuView.xaml
    /// </summary>
    public partial class AccountMenuView : UserControl, IViewFor<ViewModels.AppMenu.AccountMenuViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(RunbookStudio.ViewModels.AppMenu.AccountMenuViewModel), typeof(AccountMenuView));

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ViewModels.AppMenu.AccountMenuViewModel)value;
        }

        public ViewModels.AppMenu.AccountMenuViewModel ViewModel
        {
            get => (ViewModels.AppMenu.AccountMenuViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public AccountMenuView()
        {
            InitializeComponent();

            // The `as` cast sets ViewModel to null for any data context that is not an
            // AccountMenuViewModel.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as RunbookStudio.ViewModels.AppMenu.AccountMenuViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.DisconnectedPanel.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.ConnectedPanel.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                // The null-conditional leaves the tenant text empty while no tenant is active.
                d(this.OneWayBind(ViewModel, vm => vm.ActiveTenant, v => v.TenantTextBlock.Text, x => x?.Name));
                // Locks tenant selection while connected.
                d(this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.TenantField.IsEnabled, x => !x));
                d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantField.ItemsSource));
                // This binding is two-way, so choosing an item in TenantField writes it back to
                // ActiveTenant.
                d(this.Bind(ViewModel, vm => vm.ActiveTenant, v => v.TenantField.SelectedItem));
                d(this.BindCommand(ViewModel, vm => vm.ManageTenants, v => v.ManageTenantsButton));
            });
        }
    }
}
