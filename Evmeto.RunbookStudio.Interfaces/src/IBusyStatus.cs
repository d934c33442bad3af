/*
 * Busy indicator handle with editable status text, released by disposing it.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;

    public interface IBusyStatus : IDisposable
    {
        string StatusMessage { get; set; }
    }
}
