/*
 * Code-behind for the authentication menu view that, while the view is active, copies each
 * ViewModel value into DataContext so XAML bindings resolve against it.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitAuthenticationMenuView.xaml
    /// </summary>
    public partial class GitAuthenticationMenuView
    {

        public GitAuthenticationMenuView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));

            });
        }
    }
}
