/*
 * Heads the list of git tags and shows how many tags it holds.
 */
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitTagsView.xaml
    /// </summary>
    public partial class GitTagsView : ReactiveUserControl<GitTagsViewModel>
    {
        public GitTagsView()
        {
            InitializeComponent();

            this.WhenActivated(
                cleanUp =>
                {
                    // Makes ViewModel the DataContext so XAML bindings reach it.
                    this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(cleanUp);

                    // Formats the count in parentheses, so a ChildCount of 3 shows as "(3)".
                    this.OneWayBind(ViewModel, vm => vm.ChildCount, v => v.TagsCount.Text, x => $"({x})")
                        .DisposeWith(cleanUp);
                });
        }
    }
}
