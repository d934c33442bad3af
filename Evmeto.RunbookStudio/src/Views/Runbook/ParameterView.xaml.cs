/*
 * Shows one activity parameter: its display name, a selector over its data sources whose pick is
 * written back to DataSourceType, and a nested designer for the chosen source. The bindings live
 * from activation until d disposes them.
 */
using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// A view for one parameter of an activity
    /// </summary>
    public partial class ParameterView : ReactiveUserControl<ParameterViewModel>
    {
        public ParameterView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.DisplayName, v => v.DisplayNameText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.DataSources, v => v.DataSourceBox.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.DataSourceType, v => v.DataSourceBox.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.Designer, v => v.Designer.ViewModel));
                // ReactiveUI converts the bool, so false collapses the designer.
                d(this.OneWayBind(ViewModel, vm => vm.IsExpanded, v => v.Designer.Visibility));
            });
        }
    }
}
