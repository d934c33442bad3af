/*
 * Base for the condition group view, typed to its view model.
 */
using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public abstract class ConditionGroupViewBase : ReactiveUserControl<ConditionGroupViewModel>
    {
    }
}
