/*
 * Shows either a browse prompt or the list of recent Git repositories, picked by RepositoryCount,
 * with the browse button running the view model's Browse command.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class GitRepositoryListView
    {
        public GitRepositoryListView()
        {
            this.InitializeComponent();

            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as GitRepositoryListViewModel;
            // These bindings are made in the constructor without WhenActivated, so they last for
            // the life of the view rather than its activation.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);

            this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton);
            this.OneWayBind(ViewModel, vm => vm.RepositoryCount, v => v.BrowsePanel.Visibility, x => x == 0 ? Visibility.Visible : Visibility.Collapsed);
            this.OneWayBind(ViewModel, vm => vm.RepositoryCount, v => v.RecentListPanel.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible);

            this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.ProjectList.ItemsSource);
        }
    }
}
