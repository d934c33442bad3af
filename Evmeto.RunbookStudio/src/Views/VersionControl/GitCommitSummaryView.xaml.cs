/*
 * Shows a compact commit summary by binding the message, avatar profile, committer and date from
 * GitCommitSummaryViewModel while the view is active. It also gates the item's context menu on
 * selection: the view model fills the menu only when this commit is selected, and opening is
 * cancelled otherwise.
 */
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitCommitSummaryView.xaml
    /// </summary>
    public partial class GitCommitSummaryView : ReactiveUserControl<GitCommitSummaryViewModel>
    {

        public GitCommitSummaryView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // Set the view model to the DataContext
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Message, v => v.Message.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Profile, v => v.Avatar.Profile)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.CommittedBy, v => v.CommittedBy.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.CommittedOn, v => v.CommittedOn.Text)
                    .DisposeWith(cleanUp);

            });
        }

        /// <summary>
        /// The sender is handed on as a XamContextMenu; if it is some other type, the as-cast
        /// yields null and the view model receives null.
        /// </summary>
        private void ContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            if (ViewModel.IsSelected)
            {
                ViewModel.UpdateContextMenu(sender as XamContextMenu);
            }
            else
            {
                // In this branch IsSelected is false, so Cancel is always set to true and the menu
                // does not open for an unselected commit.
                e.Cancel = !ViewModel.IsSelected;
            }
        }

        /// <summary>
        /// It only writes a trace line and leaves e.Handled unset, so the right-click keeps routing
        /// to other handlers.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Trace.WriteLine("ListBoxItem: Right mouse button down");
        }
    }
}
