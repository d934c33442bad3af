/*
 * Shows the stash group heading with its number of child items and a menu item that runs the view
 * model's AddStash command. Every binding is made on activation and disposed on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitStashesView.xaml
    /// </summary>
    public partial class GitStashesView
    {
        public GitStashesView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
                               {
                                   // DataContext tracks ViewModel so the XAML bindings resolve
                                   // against the current view model.
                                   this.WhenAnyValue(x => x.ViewModel)
                                       .BindTo(this,
                                               x => x.DataContext)
                                       .DisposeWith(cleanUp);

                                   // A ChildCount of 0 is shown as (0), so an empty stash list
                                   // still displays a count.
                                   this.OneWayBind(ViewModel,
                                                   vm => vm.ChildCount,
                                                   v => v.StashCount.Text,
                                                   x => string.Format("({0})", x))
                                       .DisposeWith(cleanUp);

                                   // The menu item is enabled only while AddStash can execute, and
                                   // the binding is released with the others on deactivation.
                                   this.BindCommand(ViewModel,
                                                    vm => vm.AddStash,
                                                    v => v.AddStashMenuItem)
                                       .DisposeWith(cleanUp);
                               });
        }
    }
}
