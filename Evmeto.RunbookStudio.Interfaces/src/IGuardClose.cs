/*
 * Adds a callback-based close check: the callback receives whether closing may proceed.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;

    public interface IGuardClose : IClose
    {
        void CanClose(Action<bool> callback);
    }
}
