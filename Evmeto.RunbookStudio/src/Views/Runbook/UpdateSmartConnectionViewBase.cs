using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public abstract partial class UpdateSmartConnectionViewBase : ReactiveUserControl<UpdateSmartConnectionViewModel>
    {
    }
}
