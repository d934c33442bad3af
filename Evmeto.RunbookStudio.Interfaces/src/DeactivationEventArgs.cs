/*
 * Event data for deactivation, flagging whether the object was also closed.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;

    public class DeactivationEventArgs : EventArgs
    {
        public bool WasClosed { get; set; }
    }
}
