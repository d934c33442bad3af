/*
 * Code-behind that shows the parameter sets of a ParameterSetsViewModel in a list. It keeps
 * DataContext and ViewModel in step, binds the items and the selection both ways, and scrolls the
 * selected set into view. Each subscription made in WhenActivated is added to cleanUp through
 * DisposeWith, so all of them end when the view deactivates.
 */
using System;
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ParameterSetsView.xaml
    /// </summary>
    public partial class ParameterSetsView
    {
        public ParameterSetsView()
        {
            InitializeComponent();

            // A DataContext of another type sets ViewModel to null.
            this.DataContextChanged += (sender, e) => this.ViewModel = e.NewValue as ParameterSetsViewModel;

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(this.ViewModel, vm => vm.ParameterSets, v => v.ParameterSets.ItemsSource)
                    .DisposeWith(cleanUp);

                this.Bind(this.ViewModel, vm => vm.SelectedItem, v => v.ParameterSets.SelectedValue)
                    .DisposeWith(cleanUp);

                // WhereNotNull means clearing the selection scrolls nothing.
                this.WhenAnyValue(x => x.ViewModel.SelectedItem)
                    .WhereNotNull()
                    .Subscribe(x => ParameterSets.ScrollIntoView(x))
                    .DisposeWith(cleanUp);
            });
        }
    }
}
