/*
 * Root of all value descriptor kinds. Accept dispatches to the matching visitor overload.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IValueDescriptor
    {
        void Accept(IValueDescriptorVisitor visitor);
    }
}
