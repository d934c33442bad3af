/*
 * Loads a value on request; out makes TValue covariant across loader types.
 */
namespace Evmeto.RunbookStudio.Models
{
    public interface IValueLoader<out TValue>
    {
        TValue Load();
    }
}
