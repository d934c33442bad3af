/*
 * Edits one operand of a comparison condition. A combo box picks the data source type, and a
 * nested editor view shows the matching data source editor, all inside an expander whose header
 * shows the operand's description. The bindings are created each time the control activates and
 * are released when it deactivates.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ComparisonConditionOperandView.xaml
    /// </summary>
    public partial class ComparisonConditionOperandView : ComparisonConditionOperandViewBase
    {
        public ComparisonConditionOperandView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // Mirrors the view model into DataContext so that bindings declared in XAML work
                // against the same object.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.DataSourceTypes, view => view.DataSourceBox.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.DataSourceEditor, view => view.DataSourceEditor.ViewModel)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, viewModel => viewModel.IsExpanded, view => view.Expander.IsExpanded)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, viewModel => viewModel.Description, view => view.Expander.Header)
                    .DisposeWith(cleanUp);

                // Two-way, so choosing a type in the box writes it back to DataSourceType.
                this.Bind(ViewModel, viewModel => viewModel.DataSourceType, view => view.DataSourceBox.SelectedItem)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
