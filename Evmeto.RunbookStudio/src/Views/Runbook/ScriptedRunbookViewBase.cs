/*
 * Non-generic base type for the scripted runbook view, closing its view model type.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public abstract class ScriptedRunbookViewBase : ReactiveUserControl<ScriptedRunbookViewModel>
    {
    }
}
