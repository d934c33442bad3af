/*
 * Abstract, non-generic ReactiveUserControl base for views of RunbookJobParameterViewModel.
 */
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public abstract class RunbookJobParameterViewBase : ReactiveUserControl<RunbookJobParameterViewModel>
    {
    }
}
