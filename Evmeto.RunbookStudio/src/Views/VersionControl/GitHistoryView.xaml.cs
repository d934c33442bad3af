/*
 * Code-behind for the commit-history window: it lists the view model's commits and branches and
 * keeps the selected commit and branch two-way bound. It also passes the commit details to a
 * nested view. Every binding is made on activation and disposed on deactivation.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl;

/// <summary>
/// Interaction logic for GitHistoryView.xaml
/// </summary>
public partial class GitHistoryView : ReactiveWindow<GitHistoryViewModel>
{
    public GitHistoryView()
    {
        InitializeComponent();
        // Together with the DataContext binding below, either property can be set first. A
        // DataContext that is not a GitHistoryViewModel leaves ViewModel null.
        this.DataContextChanged += (s, e) => ViewModel = e.NewValue as GitHistoryViewModel;

        this.WhenActivated(cleanUp =>
        {
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.Close, v => v.CloseButton).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.Commits, v => v.CommitList.ItemsSource).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.SelectedCommit, v => v.CommitList.SelectedItem).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.Branches, v => v.BranchBox.ItemsSource).DisposeWith(cleanUp);
            // Sets the nested details control's ViewModel property, not its DataContext.
            this.OneWayBind(ViewModel, vm => vm.CommitDetails, v => v.CommitDetails.ViewModel).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.SelectedBranch, v => v.BranchBox.SelectedItem).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
        });

    }
}
