/*
 * Dialog view model for adding a runbook that exposes a read-only file path.
 */
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IAddRunbookViewModel : IDialogViewModel
    {
        string FilePath { get; }
    }
}
