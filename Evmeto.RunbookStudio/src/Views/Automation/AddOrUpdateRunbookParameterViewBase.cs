/*
 * Fixes the runbook parameter window's reactive base to the AddOrUpdateRunbookParameterViewModel
 * type.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public abstract class AddOrUpdateRunbookParameterViewBase : ReactiveWindow<AddOrUpdateRunbookParameterViewModel>
    {
    }
}
