/*
 * Hooks the dialog that makes a branch from a tag to its view model while the window is active.
 * LocalTags fills the tag list one way. The chosen item and the branch name bind two-way to
 * SelectedTag and BranchName. The OK button runs SaveAndClose, and DialogResult follows the view
 * model.
 */
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class AddGitBranchFromTagView : ReactiveWindow<AddGitBranchFromTagViewModel>
    {
        public AddGitBranchFromTagView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindValidation(ViewModel, v => v.BranchNameField, nameof(ViewModel.BranchName)));
                d(this.BindValidation(ViewModel, v => v.TagField, nameof(ViewModel.SelectedTag)));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                // The list is only read from the view model. The user's choice travels back
                // through the SelectedItem binding below.
                d(this.OneWayBind(ViewModel, vm => vm.LocalTags, v => v.TagField.ItemsSource));

                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchNameField.Text));
                // SelectedItem is typed as object, so this binding carries whatever element
                // LocalTags holds.
                d(this.Bind(ViewModel, vm => vm.SelectedTag, v => v.TagField.SelectedItem));
            });
        }
    }
}
