/*
 * Code-behind for the copy smart connection window: on activation it ties the window to its view
 * model, attaches validation to the name and tenant inputs, shows read-only connection details,
 * and syncs name, tenant, description and dialog result both ways. Each binding is handed to the
 * activation's disposal action, so all are released when the window deactivates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class CopySmartConnectionView : CopySmartConnectionViewBase
    {
        public CopySmartConnectionView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Setting DataContext to the view model lets XAML child bindings resolve against
                // it, and WhenAnyValue re-applies it if ViewModel is replaced.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindValidation(this.ViewModel, vm => vm.Name, v => v.NameBox));
                d(this.BindValidation(this.ViewModel, vm => vm.Tenant, v => v.TenantBox));

                d(this.OneWayBind(this.ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox.Text));
                d(this.OneWayBind(this.ViewModel, vm => vm.ConnectionFields, v => v.ConnectionFieldsListBox.ItemsSource));
                d(this.OneWayBind(this.ViewModel, vm => vm.Tenants, v => v.TenantBox.ItemsSource));

                d(this.OneWayBind(this.ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
                d(this.Bind(this.ViewModel, vm => vm.Name, v => v.NameBox.Text));
                d(this.Bind(this.ViewModel, vm => vm.Tenant, v => v.TenantBox.SelectedItem));
                // Two-way, so a DialogResult set by the view model reaches the window, which in
                // WPF closes a window shown with ShowDialog.
                d(this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.Bind(this.ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
            });
        }
    }

    /// <summary>
    /// Defines the XAML Base Class for the Update Smart Connection Window
    /// </summary>
    public abstract class UpdateSmartConnectionViewBase : ReactiveUI.ReactiveWindow<UpdateSmartConnectionViewModel>
    {
    }

    /// <summary>
    /// Defines the XAML Base Class for the Copy Smart Connection Window
    /// </summary>
    public abstract class CopySmartConnectionViewBase : ReactiveUI.ReactiveWindow<CopySmartConnectionViewModel>
    {
    }
}
