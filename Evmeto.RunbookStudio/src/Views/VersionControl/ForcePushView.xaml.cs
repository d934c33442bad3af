/*
 * Code-behind for the force-push dialog: on activation it shows the view model's branch and
 * tracked branch, wires the pull and force-push buttons to its commands, and binds the window's
 * result to the view model.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl;

/// <summary>
/// Interaction logic for ForcePushView.xaml
/// </summary>
public partial class ForcePushView : ReactiveWindow<ForcePushViewModel>
{
    public ForcePushView()
    {
        InitializeComponent();

        this.WhenActivated(cleanUp =>
        {
            // Copies ViewModel into DataContext, so bindings declared in XAML see the same object
            // as these code bindings.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.BranchName, v => v.BranchName.Text).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.TrackedBranch, v => v.TrackedBranchName.Text).DisposeWith(cleanUp);

            this.BindCommand(ViewModel, vm => vm.Pull, v => v.PullButton).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.ForcePush, v => v.ForcePushButton).DisposeWith(cleanUp);
            // Two-way, so a DialogResult set by the view model reaches the window's own
            // DialogResult.
            this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult);
        });
    }
}
