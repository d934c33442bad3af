/*
 * Lets the user pick a runbook parameter from the view model's list in the ParameterName selector,
 * with validation on that selector, and keeps ViewModel and DataContext in step.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using MoreLinq;
using System.Reactive.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Non-generic base fixing the view model type, so the partial view below can inherit it.
    /// </summary>
    public abstract class RunbookParameterDataSourceViewBase : ReactiveUserControl<RunbookParameterDataSourceViewModel>
    {
    }

    /// <summary>
    /// Interaction logic for RunbookParameterDataSourceView.xaml
    /// </summary>
    public partial class RunbookParameterDataSourceView : RunbookParameterDataSourceViewBase
    {
        public RunbookParameterDataSourceView()
        {
            InitializeComponent();
            // Using `as` gives null for other DataContext types instead of throwing.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as RunbookParameterDataSourceViewModel;
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext));

                // Validation for the "ParameterName" property is tied to the ParameterName
                // control.
                d(this.BindValidation(ViewModel, v => v.ParameterName, "ParameterName"));
                d(this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.ParameterName.ItemsSource));

                // Two-way: picking an item sets SelectedParameter, and setting it in the view
                // model moves the selection.
                d(this.Bind(ViewModel, vm => vm.SelectedParameter, v => v.ParameterName.SelectedItem));
                
            });
        }
    }
}
