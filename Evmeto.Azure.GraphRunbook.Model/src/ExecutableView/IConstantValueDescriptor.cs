/*
 * Value descriptor that holds a fixed value of any type.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IConstantValueDescriptor : IValueDescriptor
    {
        object Value { get; }
    }
}
