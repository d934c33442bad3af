/*
 * Contract for objects that can be activated and announce it through an event.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
        event EventHandler<ActivationEventArgs> Activated;
    }
}
