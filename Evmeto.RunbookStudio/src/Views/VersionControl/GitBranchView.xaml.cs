/*
 * Displays one Git branch: its name, a check mark when it is the head, and ahead/behind
 * indicators. The ahead/behind indicators appear only when their counts are positive, and their
 * tooltips carry the counts. Double-clicking the branch sends a single value into the Checkout
 * command. Each time the context menu opens, the view model is asked to fill the custom menu. All
 * bindings are made on activation and disposed on deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitBranchView.xaml
    /// </summary>
    public partial class GitBranchView
    {
        public GitBranchView()
        {
            InitializeComponent();

            this.WhenActivated(cleanup =>
                               {
                                   this.WhenAnyValue(x => x.ViewModel)
                                       .BindTo(this,
                                               x => x.DataContext)
                                       .DisposeWith(cleanup);

                                   this.OneWayBind(ViewModel,
                                                   vm => vm.Name,
                                                   v => v.NameText.Text)
                                       .DisposeWith(cleanup);

                                   // Collapsed rather than Hidden, so a non-head branch reserves
                                   // no space for the check mark.
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.IsHead,
                                                   v => v.CheckMarkSymbol.Visibility,
                                                   x => x ? Visibility.Visible : Visibility.Collapsed)
                                       .DisposeWith(cleanup);

                                   // A count of 0 or less collapses the indicator. For example,
                                   // AheadBy 3 shows it and BehindBy 0 hides the behind indicator.
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.AheadBy,
                                                   v => v.AheadByText.Visibility,
                                                   x => (x > 0) ? Visibility.Visible : Visibility.Collapsed)
                                       .DisposeWith(cleanup);

                                   this.OneWayBind(ViewModel,
                                                   vm => vm.BehindBy,
                                                   v => v.BehindByText.Visibility,
                                                   x => (x > 0) ? Visibility.Visible : Visibility.Collapsed)
                                       .DisposeWith(cleanup);

                                   // The tooltips are updated whatever the visibility is. AheadBy
                                   // 3 gives "3 ahead", and a hidden indicator still holds "0
                                   // ahead".
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.AheadBy,
                                                   v => v.AheadByText.ToolTip,
                                                   x => string.Format("{0} ahead", x))
                                       .DisposeWith(cleanup);

                                   this.OneWayBind(ViewModel,
                                                   vm => vm.BehindBy,
                                                   v => v.BehindByText.ToolTip,
                                                   x => string.Format("{0} behind", x))
                                       .DisposeWith(cleanup);
                               });
        }

        /// <summary>
        /// Pipes one Unit through InvokeCommand, so Checkout is started by ReactiveUI's command
        /// invocation rather than by calling the command directly. The subscription is disposed
        /// right afterwards.
        /// </summary>
        private void GitBranchView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Observable.Return(default(System.Reactive.Unit))
                      .InvokeCommand(ViewModel, x => x.Checkout)
                      .Dispose();
        }

        /// <summary>
        /// The menu is rebuilt on every opening, so its items reflect the branch's state at that
        /// moment.
        /// </summary>
        private void XamContextMenu_OnOpening(object sender, Infragistics.Controls.Menus.OpeningEventArgs e)
        {
            ViewModel.UpdateContextMenu(CustomMenu);
        }
    }
}
