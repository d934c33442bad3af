/*
 * Lists Git branches. On activation it mirrors the view model into DataContext and shows the
 * number of children in parentheses, with both bindings disposed on deactivation.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.VersionControl;

using System.Windows;
using Infragistics.Controls.Menus;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitBranchesView.xaml
    /// </summary>
    public partial class GitBranchesView : ReactiveUserControl<GitBranchesViewModel>
    {
        public GitBranchesView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // Formats the count as text in brackets. For example, ChildCount 4 displays "(4)".
                this.OneWayBind(ViewModel, vm => vm.ChildCount, v => v.BranchCount.Text, x => $"({x})")
                    .DisposeWith(cleanUp);
            });
        }
    }
}
