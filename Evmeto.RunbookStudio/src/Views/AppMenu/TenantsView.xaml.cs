/*
 * Code-behind for a tenant-list window that connects a TenantsViewModel to its controls through
 * ReactiveUI bindings. The view model comes in through DataContext and, once the window is
 * activated, is mirrored back into DataContext. The list's selection is bound both ways and its
 * items one way. The buttons run the model's create, update, delete, export, import and close
 * commands, and a double-click runs update as well.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for TenantsView.xaml
    /// </summary>
    public partial class TenantsView : ReactiveWindow<TenantsViewModel>
    {
        public TenantsView()
        {
            InitializeComponent();

            // Any DataContext that is not a TenantsViewModel leaves ViewModel null.
            DataContextChanged += (s, e) => ViewModel = (e.NewValue as TenantsViewModel);

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.TenantList.ActiveDataItem));
                d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantList.DataSource));

                d(this.BindCommand(ViewModel, vm => vm.Create, v => v.AddButton));
                d(this.BindCommand(ViewModel, vm => vm.Update, v => v.EditButton));
                d(this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton));

                d(this.BindCommand(ViewModel, vm => vm.Export, v => v.ExportButton));
                d(this.BindCommand(ViewModel, vm => vm.Import, v => v.ImportButton));

                d(this.BindCommand(ViewModel, vm => vm.Close, v => v.OkButton));
                // Bound both ways so the model can set the result; on a window shown with
                // ShowDialog, setting it closes the window.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        private void TenantRegistrations_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A single Unit is pushed so the Update command runs just as if Edit were pressed.
            // InvokeCommand skips the call while the command cannot execute.
            Observable.Return(Unit.Default)
                .InvokeCommand(ViewModel, x => x.Update);
        }
    }
}
