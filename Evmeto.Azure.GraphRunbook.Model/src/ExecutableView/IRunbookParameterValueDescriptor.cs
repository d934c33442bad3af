/*
 * Value descriptor that refers to one of the runbook's parameters by name.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IRunbookParameterValueDescriptor : IValueDescriptor
    {
        ParameterName ParameterName { get; }
    }
}
