/*
 * Displays a git remote as its name, with its URL as the tooltip. Its context menu has Fetch, Edit
 * and Remove items that carry the remote's name and run the matching view model commands. The
 * bindings are built inside WhenActivated each time the control becomes active.
 */
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.Common.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitRemoteView.xaml
    /// </summary>
    public partial class GitRemoteView
    {
        public GitRemoteView()
        {
            InitializeComponent();

            this.WhenActivated(cleanup =>
                               {
                                   // Mirroring ViewModel into DataContext lets bindings declared
                                   // in the XAML resolve against the same object as these code
                                   // bindings, including after the view model is replaced.
                                   this.WhenAnyValue(x => x.ViewModel)
                                       .BindTo(this,
                                               x => x.DataContext)
                                       .DisposeWith(cleanup);

                                   this.OneWayBind(ViewModel,
                                                   vm => vm.Name,
                                                   v => v.NameText.Text)
                                       .DisposeWith(cleanup);

                                   // The converter gives the tooltip the URL's OriginalString, the
                                   // text as it was supplied rather than a normalized form.
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.Url,
                                                   v => v.LayoutRoot.ToolTip,
                                                   x => x.OriginalString)
                                       .DisposeWith(cleanup);

                                   // An underscore in a WPF menu header marks an access key, so
                                   // the name goes through EscapeUnderscores before it is
                                   // prefixed; a remote named origin gives the header Fetch
                                   // origin.
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.Name,
                                                   v => v.FetchMenuItem.Header,
                                                   x => "Fetch " + x.EscapeUnderscores())
                                       .DisposeWith(cleanup);

                                   // The Edit header follows the same rule and runs the Update
                                   // command.
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.Name,
                                                   v => v.EditMenuItem.Header,
                                                   x => "Edit " + x.EscapeUnderscores())
                                       .DisposeWith(cleanup);

                                   this.OneWayBind(ViewModel,
                                                   vm => vm.Name,
                                                   v => v.RemoveMenuItem.Header,
                                                   x => "Remove " + x.EscapeUnderscores())
                                       .DisposeWith(cleanup);

                                   // Each menu item runs its command on click and is enabled or
                                   // disabled by that command's CanExecute.
                                   this.BindCommand(ViewModel,
                                                    vm => vm.Fetch,
                                                    v => v.FetchMenuItem);

                                   this.BindCommand(ViewModel,
                                                    vm => vm.Update,
                                                    v => v.EditMenuItem);

                                   this.BindCommand(ViewModel,
                                                    vm => vm.Remove,
                                                    v => v.RemoveMenuItem);
                               });
        }
    }
}
