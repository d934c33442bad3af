/*
 * Dialog exposing a SaveAndClose ReactiveCommand that takes and returns Unit.
 */
using ReactiveUI;
using System.Reactive;

namespace Evmeto.RunbookStudio.ViewModels
{
    public interface ISaveDialogViewModel : IDialogViewModel
    {
        ReactiveCommand<Unit, Unit> SaveAndClose { get; }
    }
}
