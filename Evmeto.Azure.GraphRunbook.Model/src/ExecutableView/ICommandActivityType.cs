/*
 * Invocation type for a command that also carries the name of its module.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface ICommandActivityType:IInvocationActivityType
    {
        string ModuleName { get; }
    }
}
