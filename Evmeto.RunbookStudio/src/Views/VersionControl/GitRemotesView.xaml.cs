/*
 * Shows the remotes group heading with a count of its child items. It also has a menu item for
 * adding a remote, and both are bound to the view model while the control is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitRemotesView.xaml
    /// </summary>
    public partial class GitRemotesView
    {
        public GitRemotesView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
                               {
                                   // Keeping DataContext equal to ViewModel lets the XAML's own
                                   // bindings follow a view model swap.
                                   this.WhenAnyValue(x => x.ViewModel)
                                       .BindTo(this,
                                               x => x.DataContext)
                                       .DisposeWith(cleanUp);

                                   // The count is wrapped in parentheses, so a ChildCount of 3
                                   // appears as (3).
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.ChildCount,
                                                   v => v.RemotesCount.Text,
                                                   x => string.Format("({0})", x))
                                       .DisposeWith(cleanUp);

                                   // Disposing through cleanUp detaches AddRemote from the menu
                                   // item when the control deactivates.
                                   this.BindCommand(ViewModel,
                                                    vm => vm.AddRemote,
                                                    v => v.AddRemoteMenuItem)
                                       .DisposeWith(cleanUp);
                               });
        }
    }
}
