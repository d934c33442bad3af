/*
 * Fixes a reactive user control's view model type to the graphical runbook view model.
 */
using System.CodeDom.Compiler;
using System.Reactive.Linq;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public abstract class GraphicalRunbookViewBase : ReactiveUserControl<ViewModels.Runbook.GraphicalRunbookViewModel>{}
}
