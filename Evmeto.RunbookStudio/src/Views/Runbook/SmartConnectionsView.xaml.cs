/*
 * Hosts the smart-connections dialog. While it is active, the toolbar buttons run the view model's
 * commands, and the grid shows the view model's list and tracks the selected item in both
 * directions. The window's DialogResult also follows the view model's. Double-click, Enter and
 * Delete on the grid run the same Update and Delete commands with the current selection.
 */
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Closes the generic window type so the XAML root can derive from a non-generic class.
    /// </summary>
    public abstract class SmartConnectionsViewBase : ReactiveWindow<SmartConnectionsViewModel>
    {

    }

    /// <summary>
    /// Interaction logic for SmartConnectionsView.xaml
    /// </summary>
    public partial class SmartConnectionsView : SmartConnectionsViewBase
    {
        public SmartConnectionsView()
        {
            InitializeComponent();

            this.WhenActivated((d) =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindCommand(ViewModel, vm => vm.Add, v => v.AddButton));
                // These commands get the view model's SelectedItem as their parameter, and the
                // last binding keeps it current with the grid's active item.
                d(this.BindCommand(ViewModel, vm => vm.Update, v => v.UpdateButton, x => x.SelectedItem));
                d(this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton, x => x.SelectedItem));
                d(this.BindCommand(ViewModel, vm => vm.Copy, v => v.CopyButton, x => x.SelectedItem));
                d(this.BindCommand(ViewModel, vm => vm.Export, v => v.ExportButton));
                d(this.BindCommand(ViewModel, vm => vm.Import, v => v.ImportButton));

                d(this.BindCommand(ViewModel, vm => vm.Close, v => v.OkButton));

                d(this.Bind(ViewModel, vm => vm.ShowActiveOnly, v => v.ShowActiveOnly.IsChecked));
                d(this.OneWayBind(ViewModel, vm => vm.SmartConnections, v => v.SmartConnections.DataSource));
                // Setting a window's DialogResult closes it when it was shown with ShowDialog, so
                // this two-way binding lets the view model end the dialog.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.SmartConnections.ActiveDataItem));
            });
        }

        private void SmartConnections_MouseDoubleClick(object sender, MouseButtonEventArgs e) =>
            Observable.Return(ViewModel?.SelectedItem).InvokeCommand(ViewModel, vm => vm.Update);

        private void SmartConnections_OnKeyDown(object sender, KeyEventArgs e)
        {
            const Key enterKey = Key.Enter;
            const Key deleteKey = Key.Delete;

            switch (e.Key)
            {
                case enterKey:
                    Observable.Return(ViewModel?.SelectedItem).InvokeCommand(ViewModel, vm => vm.Update);
                    // Marking the key as handled stops the grid or parent elements from also
                    // acting on Enter.
                    e.Handled = true;
                    break;
                case deleteKey:
                    Observable.Return(ViewModel?.SelectedItem).InvokeCommand(ViewModel, vm => vm.Delete);
                    e.Handled = true;
                    break;
            }
        }
    }
}
