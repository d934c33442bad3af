/*
 * Adds a typed result to a dialog, wrapped in an Optional that can be empty.
 */
using DynamicData.Kernel;

namespace Evmeto.RunbookStudio.ViewModels
{
    public interface IDialogViewModel<TResult> : IDialogViewModel
    {
        Optional<TResult> Result { get; }
    }
}
