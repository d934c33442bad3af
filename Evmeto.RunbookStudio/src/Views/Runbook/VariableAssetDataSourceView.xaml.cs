/*
 * Lets a user pick a variable name, offering the view model's variable list and showing validation
 * for the chosen name. It implements IViewFor by hand, keeping the view model in a dependency
 * property and taking it from DataContext.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// A view for getting data sources from variable assets
    /// </summary>
    public partial class VariableAssetDataSourceView : UserControl, IViewFor<VariableAssetDataSourceViewModel>
    {
        /// <summary>
        /// Storing the view model here gives WPF change notifications whenever it is replaced.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(VariableAssetDataSourceViewModel), typeof(VariableAssetDataSourceView));

        public VariableAssetDataSourceView()
        {
            InitializeComponent();

            // The view model flows in from DataContext here, the opposite of the other views, and
            // any other DataContext type sets ViewModel to null.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as VariableAssetDataSourceViewModel;

            this.WhenActivated(d =>
            {
                d(this.BindValidation(ViewModel, v => v.VariableName, nameof(ViewModel.VariableName)));

                d(this.OneWayBind(ViewModel, vm => vm.Variables, v => v.VariableName.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.VariableName, v => v.VariableName.Text));
            });
        }

        /// <summary>
        /// Untyped access for ReactiveUI; assigning an object of another type throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (VariableAssetDataSourceViewModel)value; }
        }

        public VariableAssetDataSourceViewModel ViewModel
        {
            get { return (VariableAssetDataSourceViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
