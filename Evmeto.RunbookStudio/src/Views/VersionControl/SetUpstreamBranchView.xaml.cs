/*
 * Dialog window for choosing a remote and a branch name as the upstream of a local branch. The
 * local branch name is read-only, while the remote and branch name go two ways. Validation marks
 * invalid input, and SaveAndClose with DialogResult ends the dialog.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for SetUpstreamBranchView.xaml
    /// </summary>
    public partial class SetUpstreamBranchView : ReactiveWindow<SetUpstreamBranchViewModel>
    {
        public SetUpstreamBranchView()
        {
            InitializeComponent();

            this.WhenActivated(
                cleanUp =>
                {
                    this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(cleanUp);

                    // SaveButton runs SaveAndClose and is enabled only while the command can
                    // execute.
                    this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveButton)
                        .DisposeWith(cleanUp);

                    this.OneWayBind(ViewModel, vm => vm.Branch.FriendlyName, v => v.LocalBranchName.Text)
                        .DisposeWith(cleanUp);

                    // Remotes are bound before the SelectedItem binding below, so the selection
                    // has items to match.
                    this.OneWayBind(ViewModel, vm => vm.Remotes, v => v.Remote.ItemsSource)
                        .DisposeWith(cleanUp);

                    // BindValidation, from the project's extensions, ties the view model's
                    // validation for the named property to the matching control.
                    this.BindValidation(ViewModel, v => v.Remote, nameof(SetUpstreamBranchViewModel.Remote))
                        .DisposeWith(cleanUp);

                    this.BindValidation(ViewModel, v => v.BranchName, nameof(SetUpstreamBranchViewModel.BranchName))
                        .DisposeWith(cleanUp);

                    // Two-way, so picking a remote updates the view model and a remote set in code
                    // selects it here.
                    this.Bind(ViewModel, vm => vm.Remote, v => v.Remote.SelectedItem)
                        .DisposeWith(cleanUp);

                    this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchName.Text)
                        .DisposeWith(cleanUp);

                    // Two-way DialogResult lets the view model close the window when it sets a
                    // result, and returns the result to the caller.
                    this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                        .DisposeWith(cleanUp);
                });
        }
    }
}
