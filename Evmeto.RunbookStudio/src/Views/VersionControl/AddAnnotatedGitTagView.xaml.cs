/*
 * Hooks an annotated-tag dialog to its view model while the window is active. The view model
 * becomes the data context, and the save button runs SaveAndClose. The name and message boxes bind
 * two-way to TagName and Message, and DialogResult stays in step with the view model.
 */
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class AddAnnotatedGitTagView : ReactiveWindow<AddAnnotatedGitTagViewModel>
    {
        public AddAnnotatedGitTagView()
        {
            InitializeComponent();

            // Each binding is passed to d, so it is disposed when the window deactivates.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton));

                d(this.BindValidation(ViewModel, v => v.NameField, nameof(ViewModel.TagName)));
                d(this.BindValidation(ViewModel, v => v.MessageField, nameof(ViewModel.Message)));
                d(this.BindValidation(ViewModel, v => v.NameField, nameof(ViewModel.TagName)));

                d(this.Bind(ViewModel, vm => vm.TagName, v => v.NameField.Text));
                d(this.Bind(ViewModel, vm => vm.Message, v => v.MessageField.Text));

                // On a window opened with ShowDialog, setting DialogResult closes the window, so
                // the view model can end the dialog.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
