/*
 * Contract for objects that expose a settable display name.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }
}
