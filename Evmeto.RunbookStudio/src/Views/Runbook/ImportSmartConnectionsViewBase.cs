/*
 * Gives the import window a non-generic ReactiveWindow base over its view model.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public abstract class ImportSmartConnectionsViewBase : ReactiveWindow<ImportSmartConnectionsViewModel>
    {
    }
}
