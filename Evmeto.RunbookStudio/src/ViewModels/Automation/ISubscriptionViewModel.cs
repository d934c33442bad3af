/*
 * A subscription tree node with Enable and Disable commands that take and return Unit; IsEnabled
 * is get-only on this interface.
 */
using ReactiveUI;
using System.Reactive;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface ISubscriptionViewModel : IResourceViewModel
    {
        Models.Subscription Subscription { get; }
        ReactiveCommand<Unit, Unit> Enable { get; }
        ReactiveCommand<Unit, Unit> Disable { get; }
        bool IsEnabled { get; }
    }
}
