using System.Reactive.Disposables;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// The panes of the shell's left side, one tab each.
    /// </summary>
    public partial class ExplorerView : ExplorerViewBase
    {
        public ExplorerView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.OneWayBind(ViewModel, vm => vm.Panels, v => v.Panels.ItemsSource)
                    .DisposeWith(cleanUp);
            });
        }
    }

    public abstract class ExplorerViewBase : ReactiveUserControl<ExplorerViewModel>
    {
    }
}
