/*
 * Shows one comparison condition as a left operand, an operator and a right operand, with a delete
 * button wired to the view model's Remove command. The operator box and the right operand stay
 * hidden until the left operand validates. The height of the left operand sets the view model's
 * anchor.
 */
using ReactiveUI;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ComparisonConditionView.xaml
    /// </summary>
    public partial class ComparisonConditionView : ComparisonConditionViewBase
    {
        public ComparisonConditionView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.Operators, view => view.OperatorBox.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.LeftOperand, view => view.LeftOperand.ViewModel)
                    .DisposeWith(cleanUp);

                // Hide the operator selection box and the right panel if the first field is not valid
                this.OneWayBind(ViewModel, viewModel => viewModel.LeftOperand.ValidationResult.IsValid, view => view.OperatorBox.Visibility, x => x ? Visibility.Visible : Visibility.Hidden)
                    .DisposeWith(cleanUp);
                // Hidden rather than Collapsed, so the right operand keeps its layout space while
                // it is invisible.
                this.OneWayBind(ViewModel, viewModel => viewModel.LeftOperand.ValidationResult.IsValid, view => view.RightOperand.Visibility, x => x ? Visibility.Visible : Visibility.Hidden)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.RightOperand, view => view.RightOperand.ViewModel)
                    .DisposeWith(cleanUp);

                // Two-way on SelectedValue, so the chosen operator flows back to
                // ConditionOperator.
                this.Bind(ViewModel, viewModel => viewModel.ConditionOperator, view => view.OperatorBox.SelectedValue)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, x => x.Remove, x => x.DeleteButton)
                    .DisposeWith(cleanUp);
            });
        }

        private void LeftOperand_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Anchor is half the left operand's new height, so an operand 40 units tall gives 20,
            // its vertical middle.
            ViewModel.Anchor = e.NewSize.Height / 2;
        }

        private void OperatorBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, so that case is traced as 'none'
            // rather than reading the first item.
            if (e.AddedItems.Count > 0)
            {
                Trace.Write($"Comparison Operator: '{e.AddedItems[0]}'");
            }
            else
            {
                Trace.Write($"Comparison Operator: 'none'");
            }
        }
    }
}
