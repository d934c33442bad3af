/*
 * Settable free-text description for any entity that implements this interface.
 */
namespace Evmeto.Azure.GraphRunbook.Model
{
    public interface IEntityWithDescription
    {
        string Description { get; set; }
    }
}
