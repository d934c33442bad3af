/*
 * Hooks a stash dialog to its view model while the window is active. The check box binds to
 * OverrideDefaultMessage and the message box to Message. The OK button runs SaveAndClose, and
 * DialogResult is shared with the view model.
 */
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Windows.Controls;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class AddGitStashView : ReactiveWindow<AddGitStashViewModel>
    {
        public AddGitStashView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton).DisposeWith(cleanUp);
                // Validation for Message sits on MessageField, the same box whose Text is bound to
                // Message below.
                this.BindValidation(ViewModel, v => v.MessageField, nameof(ViewModel.Message)).DisposeWith(cleanUp);

                // IsChecked is a nullable bool, so an indeterminate check box state can reach the
                // view model as null.
                this.Bind(ViewModel, vm => vm.OverrideDefaultMessage, v => v.OverrideDefaultMessageCheckBox.IsChecked).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Message, v => v.MessageField.Text).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
            });
        }
    }
}
