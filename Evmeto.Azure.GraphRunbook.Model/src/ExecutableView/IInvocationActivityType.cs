/*
 * Names the command an invocation runs. Accept dispatches on the invocation's concrete kind.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IInvocationActivityType
    {
        string CommandName { get; }
        void Accept(IInvocationActivityTypeVisitor visitor);
    }
}
