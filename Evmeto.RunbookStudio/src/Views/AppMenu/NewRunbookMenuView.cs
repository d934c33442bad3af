/*
 * Menu panel that offers five kinds of new runbook, each button bound to its own command on
 * NewRunbookMenuViewModel. Setting a DataContext sets ViewModel, and once the view is activated
 * ViewModel is written back to DataContext, so either one can be set first and both end up holding
 * the same object. All bindings are made inside WhenActivated and are disposed when the view
 * deactivates.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for NewRunbookMenuView
    /// </summary>
    public partial class NewRunbookMenuView : IViewFor<NewRunbookMenuViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so the view model lives in the WPF property system rather
        /// than in a field.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(NewRunbookMenuViewModel), typeof(NewRunbookMenuView));

        public NewRunbookMenuView()
        {
            InitializeComponent();

            this.DataContextChanged += (sender, e) =>
            {
                // The as cast gives null for a DataContext of any other type, which clears
                // ViewModel instead of throwing.
                ViewModel = e.NewValue as NewRunbookMenuViewModel;
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindCommand(ViewModel, vm => vm.NewGraphPowerShellRunbook, v => v.GraphPowerShellRunbookButton));
                d(this.BindCommand(ViewModel, vm => vm.NewGraphPowerShellWorkflowRunbook, v => v.GraphPowerShellWorkflowButton));
                d(this.BindCommand(ViewModel, vm => vm.NewPowerShellRunbook, v => v.PowerShellButton));
                d(this.BindCommand(ViewModel, vm => vm.NewPowerShellWorkflowRunbook, v => v.PowerShellWorkflowButton));
                d(this.BindCommand(ViewModel, vm => vm.NewPythonRunbook, v => v.PythonRunbookButton));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NewRunbookMenuViewModel)value;
        }

        public NewRunbookMenuViewModel ViewModel
        {
            get => (NewRunbookMenuViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
