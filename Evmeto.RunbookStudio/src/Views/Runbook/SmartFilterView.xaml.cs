/*
 * Code-behind for a single smart filter editor. While active, it shows the view model's filters,
 * operations and data source designer, and binds the chosen filter, operation, data source type
 * and expanded state both ways. The view model is stored in a dependency property, is picked up
 * from `DataContext`, and is copied back into `DataContext` on activation. Pressing Delete runs
 * the view model's `Delete` command.
 */
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for SmartFilterView.xaml
    /// </summary>
    public partial class SmartFilterView : IViewFor<SmartFilterViewModel>
    {
        public SmartFilterView()
        {
            InitializeComponent();

            // A `DataContext` of any type other than `SmartFilterViewModel` sets `ViewModel` to
            // null.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as SmartFilterViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Filters, x => x.FilterField.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedFilter, v => v.FilterField.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.Operations, v => v.FilterOperationField.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedOperation, v => v.FilterOperationField.SelectedValue));
                d(this.OneWayBind(ViewModel, vm => vm.DataSourceDesigner, v => v.DataSourceDesigner.Content));
                d(this.Bind(ViewModel, vm => vm.DataSourceType, v => v.DataSourceField.SelectedValue));
                d(this.Bind(ViewModel, vm => vm.IsExpanded, v => v.Expander.IsExpanded));
            });
        }

        #region ViewModel

        /// <summary>
        /// The untyped `IViewFor` setter casts, so assigning an object of another type throws
        /// `InvalidCastException`, while null passes through.
        /// </summary>
        object ReactiveUI.IViewFor.ViewModel { get => ViewModel; set => ViewModel = (SmartFilterViewModel)value; }

        public SmartFilterViewModel ViewModel
        {
            get => (SmartFilterViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        // Using a DependencyProperty as the backing store for ViewModel. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty
            .Register(nameof(ViewModel), typeof(SmartFilterViewModel), typeof(SmartFilterView));

        #endregion ViewModel

        private void LayoutRoot_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Delete key reacts here. `Observable.Return` emits a single value, so
            // `InvokeCommand` runs `Delete` at most once, and only if the command can execute at
            // that moment.
            if (e.Key == Key.Delete)
            {
                Observable.Return(System.Reactive.Unit.Default)
                    .InvokeCommand(ViewModel, x => x.Delete);
            }
        }
    }
}
