/*
 * Contract for deactivation with events around it; the close flag separates closing from only
 * deactivating.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;

    public interface IDeactivate
    {
        event EventHandler<DeactivationEventArgs> AttemptingDeactivation;
        void Deactivate(bool close);
        event EventHandler<DeactivationEventArgs> Deactivated;
    }
}
