/*
 * Lets the user pick the retry type for a retry data source, two-way bound to the view model while
 * the view is active.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for RetryDataDataSourceView.xaml.
    /// </summary>
    public abstract class RetryDataDataSourceViewBase : ReactiveUserControl<RetryDataDataSourceViewModel> { }

    public partial class RetryDataDataSourceView : RetryDataDataSourceViewBase
    {
        public RetryDataDataSourceView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable cleanUp) =>
            {
                // Keeps DataContext on the current view model so XAML bindings follow it.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                // Selecting an item writes RetryType, and a RetryType change updates the
                // selection.
                this.Bind(ViewModel, viewModel => viewModel.RetryType, view => view.RetryPropertyBox.SelectedItem)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
