/*
 * Hooks a branch-name dialog to its view model while the window is active. The name box binds
 * two-way to BranchName, the OK button runs SaveAndClose, and DialogResult is shared with the view
 * model.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Windows.Controls;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class AddGitBranchHereView : ReactiveWindow<AddGitBranchHereViewModel>
    {
        public AddGitBranchHereView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // DisposeWith adds each binding to the activation's disposable set, so all of them
                // are torn down together on deactivation.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                this.BindValidation(ViewModel, v => v.BranchNameField, nameof(ViewModel.BranchName)).DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchNameField.Text).DisposeWith(cleanUp);
            });
        }
    }
}
