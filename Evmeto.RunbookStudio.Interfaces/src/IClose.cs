/*
 * Contract for requesting closure, with an optional dialog result that defaults to null.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    public interface IClose
    {
        void TryClose(bool? dialogResult = null);
    }
}
