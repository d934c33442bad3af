/*
 * Code-behind for a tag-name dialog. On activation it wires the view model's save command, the tag
 * name text, its validation and the dialog result to the window's controls, and hands each binding
 * to the activation scope so it is released on deactivation.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class AddGitTagView : ReactiveWindow<AddGitTagViewModel>
    {
        public AddGitTagView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // DataContext follows ViewModel, so XAML bindings resolve against the same object
                // as these code bindings, even if the view model is replaced.
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton));

                // Bind validation
                d(this.BindValidation(ViewModel, v => v.NameField, nameof(ViewModel.TagName)));

                // Bind Text fields
                d(this.Bind(ViewModel, vm => vm.TagName, v => v.NameField.Text));

                // Bind Dialog Result
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
