/*
 * Shows a named group of Git repositories: the DataContext handler sets ViewModel, and while the
 * view is active ViewModel is fed back into DataContext, the name fills the header and the
 * repositories fill the project list.
 */
namespace Evmeto.RunbookStudio.Views.VersionControl
{
    using ReactiveUI;

    using Evmeto.RunbookStudio.ViewModels.VersionControl;

    public partial class GitRepositoryGroupView
    {
        public GitRepositoryGroupView()
        {
            this.InitializeComponent();
            // A DataContext of any other type sets ViewModel to null.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as GitRepositoryGroupViewModel;
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.HeaderText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.ProjectList.ItemsSource));
            });
        }
    }
}
