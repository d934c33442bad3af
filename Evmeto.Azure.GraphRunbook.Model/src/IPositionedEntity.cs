/*
 * Settable integer X and Y position for an entity.
 */
namespace Evmeto.Azure.GraphRunbook.Model
{
    public interface IPositionedEntity
    {
        int PositionX { get; set; }
        int PositionY { get; set; }
    }
}
