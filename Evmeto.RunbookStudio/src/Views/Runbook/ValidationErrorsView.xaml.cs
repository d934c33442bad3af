/*
 * Code-behind for the validation issue list. While active, it binds the error and warning toggles
 * both ways, feeds the issues to the `SmartConnections` grid and shows both counts. It also hands
 * the `Continue` command to its control and binds the dialog result both ways. This view does not
 * take its view model from `DataContext`: it must be assigned through the `ViewModel` property,
 * and activation then copies it into `DataContext`.
 */
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Infragistics.Windows.DataPresenter.Events;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ValidationErrorsView.xaml
    /// </summary>
    public partial class ValidationErrorsView : IViewFor<ValidationErrorsViewModel>
    {
        public ValidationErrorsView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext));

                d(this.Bind(ViewModel, vm => vm.ShowErrors, v => v.ShowErrors.IsChecked));
                d(this.Bind(ViewModel, vm => vm.ShowWarnings, v => v.ShowWarnings.IsChecked));

                d(this.OneWayBind(ViewModel, vm => vm.Issues, v => v.SmartConnections.DataSource));
                d(this.OneWayBind(ViewModel, vm => vm.ErrorCount, v => v.ErrorCount.Text));
                d(this.OneWayBind(ViewModel, vm => vm.WarningCount, v => v.WarningCount.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Continue, v => v.Continue.Command));
                // The two-way binding lets the view model set the outcome, and any change made on
                // the view side flows back to the view model.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        #region ViewModel

        /// <summary>
        /// Because of the cast, assigning a view model of the wrong type throws
        /// `InvalidCastException`.
        /// </summary>
        object ReactiveUI.IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ValidationErrorsViewModel)value; }

        public ValidationErrorsViewModel ViewModel
        {
            get => (ValidationErrorsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        // Using a DependencyProperty as the backing store for ViewModel. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty
            .Register(nameof(ViewModel), typeof(ValidationErrorsViewModel), typeof(ValidationErrorsView));

        #endregion ViewModel
    }
}
