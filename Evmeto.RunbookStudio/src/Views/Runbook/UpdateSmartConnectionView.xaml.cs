/*
 * Dialog for editing a smart connection. Name, tenant and connection type are shown read-only and
 * the connection fields are listed, while only the description and the dialog result flow back to
 * the view model. The OK button runs SaveAndClose.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class UpdateSmartConnectionView : UpdateSmartConnectionViewBase
    {
        public UpdateSmartConnectionView()
        {
            InitializeComponent();

            // Focus on the description textbox so that the user can start typing straight away
            Loaded += (sender, e) => DescriptionBox.Focus();

            this.WhenActivated(d =>
            {
                // Each disposable passed to d is released when the view deactivates.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // One-way only: these boxes show values that the dialog does not change.
                d(this.OneWayBind(this.ViewModel, vm => vm.Name, v => v.NameBox.Text));
                d(this.OneWayBind(this.ViewModel, vm => vm.TenantName, v => v.TenantBox.Text));
                d(this.OneWayBind(this.ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox.Text));

                d(this.OneWayBind(
                     ViewModel,
                     vm => vm.ConnectionFields,
                     v => v.ConnectionFieldsListBox.ItemsSource));

                d(this.OneWayBind(ViewModel, x => x.SaveAndClose, x => x.OkButton.Command));

                // Two-way, so a DialogResult set by the view model reaches the view, and a change
                // in the view reaches the view model.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));

            });
        }
    }
}
