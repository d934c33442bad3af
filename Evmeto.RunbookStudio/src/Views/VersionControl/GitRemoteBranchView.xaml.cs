/*
 * Shows one remote branch by its name and keeps DataContext tied to the view model while the
 * control is active. A double-click runs the view model's Checkout command, and the view model
 * gets the context menu each time it opens.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitRemoteBranchView.xaml
    /// </summary>
    public partial class GitRemoteBranchView : ReactiveUserControl<GitRemoteBranchViewModel>
    {
        public GitRemoteBranchView()
        {
            InitializeComponent();

            // Bindings made here are disposed through cleanup when the control deactivates, so
            // they are rebuilt on each activation instead of piling up.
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
                               });
        }

        private void GitRemoteBranchView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Observable.Return emits its single value during subscription, so the command is
            // invoked before Dispose runs; InvokeCommand skips the call when Checkout cannot
            // execute.
            Observable.Return(default(System.Reactive.Unit))
                      .InvokeCommand(ViewModel, x => x.Checkout)
                      .Dispose();
        }

        private void CustomMenu_OnOpening(object sender, Infragistics.Controls.Menus.OpeningEventArgs e)
        {
            // The view model gets the menu before it is shown, so any change it makes to
            // CustomMenu is visible on that same opening.
            ViewModel.UpdateContextMenu(CustomMenu);
        }
    }
}
