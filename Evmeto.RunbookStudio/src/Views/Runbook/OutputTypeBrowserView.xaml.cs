/*
 * Dialog window for choosing an output type from a tree-like Browser control. On activation, the
 * window binds itself as DataContext, fills Browser from OutputTypes, and feeds the active node's
 * data into the view model's SelectedItem. It also wires OkButton to SaveAndClose and ties the
 * window's DialogResult to the view model's, so the command can close the dialog. Double-clicking
 * the browser runs the same command as the OK button.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for OutputTypeBrowserView.xaml
    /// </summary>
    public partial class OutputTypeBrowserView : Window, IViewFor<OutputTypeBrowserViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(OutputTypeBrowserViewModel), typeof(OutputTypeBrowserView));

        public OutputTypeBrowserView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.OutputTypes, v => v.Browser.ItemsSource));
                // Maps the active node to its Data. When no node is active, or Data is not an
                // OutputTypeViewModel, this yields null and SelectedItem is cleared.
                d(this.WhenAnyValue(x => x.Browser.ActiveNode)
                    .Select(x => x?.Data as OutputTypeViewModel)
                    .BindTo(this, x => x.ViewModel.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
                // Bound both ways. When the view model sets DialogResult on a window opened with
                // ShowDialog, WPF closes the window.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (OutputTypeBrowserViewModel) value;
        }

        public OutputTypeBrowserViewModel ViewModel
        {
            get => (OutputTypeBrowserViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private void Browser_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Wraps a single Unit in an observable so ReactiveUI's InvokeCommand can run
            // SaveAndClose. InvokeCommand only runs it when the command's CanExecute allows, just
            // as the OK button would.
            Observable.Return(Unit.Default).InvokeCommand(ViewModel, x => x.SaveAndClose);
        }
    }
}
