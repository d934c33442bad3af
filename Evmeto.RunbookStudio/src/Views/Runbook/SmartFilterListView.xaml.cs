/*
 * Code-behind for the smart filter list. It keeps `ViewModel` and `DataContext` pointing at the
 * same object. While the control is active, it wires each toolbar button to the matching view
 * model command and keeps the list selection in step with the view model.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for SmartFilterListView.xaml
    /// </summary>
    public partial class SmartFilterListView : ReactiveUserControl<SmartFilterListViewModel>
    {
        public SmartFilterListView()
        {
            InitializeComponent();

            // A `DataContext` set from outside becomes the view model. A value of any other type
            // turns `ViewModel` into null.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as SmartFilterListViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindCommand(ViewModel, vm => vm.Add, v => v.AddButton));
                d(this.BindCommand(ViewModel, vm => vm.Remove, v => v.RemoveButton));
                d(this.BindCommand(ViewModel, vm => vm.RemoveAll, v => v.RemoveAllButton));
                d(this.BindCommand(ViewModel, vm => vm.CollapseAll, v => v.CollapseAllButton));
                d(this.BindCommand(ViewModel, vm => vm.ExpandAll, v => v.ExpandAllButton));

                d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.Filters.SelectedItem));
            });
        }
    }
}
