/*
 * Narrows Model to InvokeRunbookActivity, hiding the ParameterizedActivity Model when accessed
 * through this interface.
 */
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IRunbookActivityViewModel : IParameterizedActivityViewModel
    {
        InvokeRunbookActivity Model { get; }
    }
}
