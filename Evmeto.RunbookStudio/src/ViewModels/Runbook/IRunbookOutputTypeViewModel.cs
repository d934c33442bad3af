/*
 * One runbook output type as a reactive object, with an Id, an editable TypeName and deletion
 * through a command or through Remove.
 */
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IRunbookOutputTypeViewModel : IReactiveObject
    {
        string Id { get; }
        string TypeName { get; set; }
        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; }

        void Remove();
    }
}
