/*
 * Runs the pending-changes panel. When the control activates, it binds the change count to a
 * header, the stage-all checkbox, the discard and commit buttons, the file list, the detached-head
 * warning and the amend flag. Each binding is handed to d so it is disposed when the control
 * deactivates.
 */
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class FileChangesView : ReactiveUserControl<FileChangesViewModel>
    {
        public FileChangesView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.ChangeCount, v => v.HeaderTextBlock.Text, FormatHeader));

                d(this.Bind(ViewModel, vm => vm.AllSelected, v => v.StageAllCheckbox.IsChecked));

                // The checkbox is both two-way bound to AllSelected and bound to SelectAll, so one
                // click toggles IsChecked and also runs the command.
                d(this.BindCommand(ViewModel, vm => vm.SelectAll, v => v.StageAllCheckbox));

                d(this.BindCommand(ViewModel, vm => vm.DiscardAll, v => v.DiscardAllButton));

                d(this.BindCommand(ViewModel, vm => vm.Commit, v => v.CommitButton));

                d(this.OneWayBind(ViewModel, vm => vm.CommitHelp, v => v.CommitButton.Content));

                d(this.OneWayBind(ViewModel, vm => vm.ChangedFiles, v => v.ChangedFilesList.ItemsSource));

                d(this.OneWayBind(ViewModel, vm => vm.IsDetachedHead, v => v.IsDetachedHeadWarning.Visibility, b => b ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));

                d(this.Bind(ViewModel, vm => vm.IsAmending, v => v.IsAmendingCheckBox.IsChecked));
            });
        }

        /// <summary>
        /// Returns "No Changes" for 0 and "1 changed file" for 1. Any other count, including a
        /// negative one, uses the plural form, e.g. 3 gives "3 changed files".
        /// </summary>
        private static string FormatHeader(int numChanged)
        {
            switch (numChanged)
            {
                case 0: return "No Changes";
                case 1: return "1 changed file";
                // The var pattern matches every value, so the switch always returns and needs no
                // trailing return.
                case var other: return $"{other} changed files";
            }
        }
    }
}
