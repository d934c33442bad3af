/*
 * Dialog for exporting smart connections to a file. On activation it shows validation for
 * password, confirmation and tenant, wires browse and save commands, and binds the form fields
 * both ways. The export-all checkbox disables the tenant picker. DialogResult is bound, so the
 * view model can close the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class ExportSmartConnectionsView : ReactiveWindow<ExportSmartConnectionsViewModel>
    {
        public ExportSmartConnectionsView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindValidation(ViewModel, vm => vm.Password, v => v.PasswordBox));
                d(this.BindValidation(ViewModel, vm => vm.ConfirmPassword, v => v.ConfirmPasswordBox));
                d(this.BindValidation(ViewModel, vm => vm.Tenant, v => v.TenantBox));

                d(this.BindCommand(ViewModel, vm => vm.BrowseFilePath, v => v.BrowseButton));
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));

                d(this.Bind(ViewModel, vm => vm.ExportAllConnections, v => v.ExportAllBox.IsChecked));

                d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantBox.ItemsSource));
                // Inverts the flag: with export-all checked, IsEnabled becomes false and no single
                // tenant can be picked.
                d(this.OneWayBind(ViewModel, vm => vm.ExportAllConnections, v => v.TenantBox.IsEnabled, x => !x));
                d(this.Bind(ViewModel, vm => vm.Tenant, v => v.TenantBox.SelectedItem));

                d(this.Bind(ViewModel, vm => vm.Password, v => v.PasswordBox.Password));
                d(this.Bind(ViewModel, vm => vm.ConfirmPassword, v => v.ConfirmPasswordBox.Password));
                d(this.Bind(ViewModel, vm => vm.FilePath, x => x.FilePathBox.Text));

                // Setting DialogResult closes a window opened with ShowDialog.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
