/*
 * Event data for activation, flagging whether initialization also took place.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;

    public class ActivationEventArgs : EventArgs
    {
        public bool WasInitialized { get; set; }
    }
}
