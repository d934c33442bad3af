/*
 * Edits one tenant's registration in a dialog that handles both a new tenant and an existing one.
 * Its view model comes in through DataContext and is mirrored back to DataContext while the window
 * is active. Once activated, the window binds the title and the Name field's enabled state to
 * IsNewTenant. The four text fields are bound two-way, each with its own validation display. The
 * OK button is bound to SaveAndClose, and DialogResult is linked two-way.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public partial class AddOrUpdateTenantView : ReactiveWindow<AddOrUpdateTenantViewModel>
    {
        public AddOrUpdateTenantView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                // The "as" cast makes any DataContext that is not an AddOrUpdateTenantViewModel
                // set ViewModel to null.
                ViewModel = e.NewValue as AddOrUpdateTenantViewModel;
            };

            this.WhenActivated(d =>
            {
                // One-way data bindings
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // Name is read only when IsNewTenant emits. For example, for an existing tenant
                // named "Contoso" the title is "Update Tenant - Contoso", and it stays that way if
                // the name is edited later.
                d(this.OneWayBind(ViewModel, vm => vm.IsNewTenant, v => v.Title, x => x ? "Register New Tenant" : $"Update Tenant - {ViewModel.Name}"));
                // The Name field is enabled only for new tenants, so an existing tenant's name
                // cannot be changed in this dialog.
                d(this.OneWayBind(ViewModel, vm => vm.IsNewTenant, v => v.NameField.IsEnabled));

                // Two-way data bindings
                d(this.Bind(ViewModel, vm => vm.Name, v => v.NameField.Text));
                d(this.Bind(ViewModel, vm => vm.TenantId, v => v.TenantIdField.Text));
                d(this.Bind(ViewModel, vm => vm.ApplicationId, v => v.ApplicationIdField.Text));
                d(this.Bind(ViewModel, vm => vm.Redirect, v => v.RedirectUriField.Text));
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                // Binding for validation errors
                d(this.BindValidation(ViewModel, v => v.NameField, "Name"));
                // Each string must match a view model property name for that field's validation
                // errors to show.
                d(this.BindValidation(ViewModel, v => v.TenantIdField, "TenantId"));
                d(this.BindValidation(ViewModel, v => v.ApplicationIdField, "ApplicationId"));
                d(this.BindValidation(ViewModel, v => v.RedirectUriField, "Redirect"));

                // Bindings for UI actions
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
            });
        }
    }
}
