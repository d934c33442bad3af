/*
 * Shows and edits a runbook's input parameters and output types in two list boxes, kept in step
 * with a RunbookInputOutputViewModel through ReactiveUI while the view is active. Each list is
 * paired with a placeholder, and the HasInputs and HasOutputTypes flags decide which of the pair
 * is visible. The add buttons run view model commands. Key and double-click handlers read the
 * bound selection and run Update or Delete on the selected item. When the view deactivates, the
 * view model is asked to clean up empty or duplicate output types.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class RunbookInputOutputView : IViewFor<RunbookInputOutputViewModel>
    {
        public RunbookInputOutputView()
        {
            InitializeComponent();

            DataContextChanged += (sender, e) => ViewModel = e.NewValue as RunbookInputOutputViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.InputParameters, v => v.InputsListBox.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.OutputTypes, v => v.OutputTypesListBox.ItemsSource));
                // This pair and the next use opposite mappings, so exactly one of the list and its
                // "nothing to display" text is visible for each flag value.
                d(this.OneWayBind(ViewModel, vm => vm.HasInputs, v => v.InputsListBox.Visibility,
                    x => x ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.HasInputs, v => v.NoInputsToDisplay.Visibility,
                    x => x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.HasOutputTypes, v => v.OutputTypesListBox.Visibility,
                    x => x ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.HasOutputTypes, v => v.NoOutputTypesToDisplay.Visibility,
                    x => x ? Visibility.Collapsed : Visibility.Visible));

                d(this.BindCommand(ViewModel, vm => vm.AddInputParameter, v => v.AddParameterButton));
                d(this.BindCommand(ViewModel, vm => vm.AddOutputType, v => v.AddOutputTypeButton));

                // These selection bindings feed SelectedParameter and SelectedOutput, which the
                // key and mouse handlers below depend on.
                d(this.Bind(ViewModel, vm => vm.SelectedParameter, v => v.InputsListBox.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.SelectedOutput, v => v.OutputTypesListBox.SelectedItem));
                
                // Disposable.Create runs its action when the activation disposables are released,
                // so cleanup happens on deactivation; the null check covers a view model already
                // cleared by then.
                d(Disposable.Create(() => ViewModel?.CleanupEmptyOrDuplicateOutputTypes()));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (RunbookInputOutputViewModel)value;
        }

        public RunbookInputOutputViewModel ViewModel
        {
            get => (RunbookInputOutputViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(RunbookInputOutputViewModel), typeof(RunbookInputOutputView));

        /// <summary>
        /// Return edits and Delete removes the selected parameter; other keys are ignored, as is
        /// any key press when nothing is selected.
        /// </summary>
        private void InputsListBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            var selectedParam = ViewModel.SelectedParameter;

            if (selectedParam is null) return;

            switch (e.Key)
            {
                case Key.Return:
                    // Observable.Return emits one value, so InvokeCommand runs the command once,
                    // and only if the command can execute.
                    Observable.Return(Unit.Default).InvokeCommand(selectedParam, x => x.Update);
                    break;
                case Key.Delete:
                    Observable.Return(Unit.Default).InvokeCommand(selectedParam, x => x.Delete);
                    break;
            }
        }

        /// <summary>
        /// Double-clicking a selected parameter runs the same Update command as pressing Return.
        /// </summary>
        private void InputsListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedParam = ViewModel.SelectedParameter;
            if (selectedParam != null)
            {
                Observable.Return(Unit.Default).InvokeCommand(selectedParam, x => x.Update);
            }
        }

        private void OutputTypesListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Only Delete is handled for output types; there is no Return path like the one for
        /// parameters.
        /// </summary>
        private void OutputTypesListBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            var selectedOutput = ViewModel.SelectedOutput;

            if (selectedOutput is null) return;

            if (e.Key == Key.Delete)
            {
                Observable.Return(Unit.Default).InvokeCommand(selectedOutput, x => x.Delete);
            }
        }
    }
}
