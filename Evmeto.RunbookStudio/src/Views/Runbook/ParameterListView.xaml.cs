/*
 * Code-behind for a searchable, expandable list of parameters. It keeps DataContext and ViewModel
 * in step. While active, it binds the visible parameters, the two-way selection, the
 * optional-parameter toggle and the search text to ParameterListViewModel. It also wires four
 * context-menu commands. A subscription scrolls the selected parameter back into view, and a key
 * handler lets the arrow keys expand or collapse it.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ParameterListView.xaml
    /// </summary>
    public partial class ParameterListView
    {
        public ParameterListView()
        {
            InitializeComponent();

            // A DataContext that is not a ParameterListViewModel sets ViewModel to null.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as ParameterListViewModel;
            this.WhenActivated(d =>
            {
                // set the view model as the data context
                d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.VisibleParameters, v => v.Parameters.ItemsSource));

                // two way bind the selected parameter
                d(this.Bind(ViewModel, vm => vm.SelectedParameter, v => v.Parameters.SelectedItem));

                // two way bind parameter options
                d(this.Bind(ViewModel, vm => vm.ShowOptionalParameters, v => v.ShowOptional.IsChecked));
                d(this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchText.Text));
                d(this.BindCommand(ViewModel, vm => vm.ExpandAll, v => v.ExpandAllMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.CollapseAll, v => v.CollapseAllMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.ClearAllParameters, v => v.ClearAllParametersMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.ClearAllOptionalParameters, v => v.ClearAllOptionalParametersMenuItem));

                // A count of 3, for example, labels the toggle "3 Optional".
                d(this.OneWayBind(ViewModel, vm => vm.OptionalParametersCount, v => v.ShowOptional.Content, x => $"{x} Optional"));

                // ensure the selected parameter is in view when selecting
                d(this.WhenAnyValue(x => x.ViewModel.SelectedParameter.IsExpanded,
                        x => x.ViewModel.SelectedParameter.Designer.DataSource)
                    .ObserveOnMainThread()
                    .Select(_ => ViewModel?.SelectedParameter)
                    .Where(x => x != null)
                    .Subscribe(x => Parameters.ScrollIntoView(x)));
            });
        }

        /// <summary>
        /// Arrow keys act on the selected parameter: Right expands it and Left collapses it.
        /// Nothing happens when there is no view model or no selection.
        /// </summary>
        private void Parameters_KeyDown(object sender, KeyEventArgs e)
        {
            IParameterViewModel selectedParameter = ViewModel?.SelectedParameter;
            if (selectedParameter == null)
            {
                return;
            }
            
            e.Handled = false;

            // With Shift, Ctrl or Alt held, the handler returns without acting on the key.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            if (e.Key == Key.Right)
            {
                selectedParameter.IsExpanded = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                selectedParameter.IsExpanded = false;
                e.Handled = true;
            }

            e.Handled = false;
        }
    }
}
