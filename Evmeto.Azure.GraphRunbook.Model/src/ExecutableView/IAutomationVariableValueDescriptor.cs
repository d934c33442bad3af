/*
 * Value descriptor that refers to an automation variable asset by name.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IAutomationVariableValueDescriptor : IValueDescriptor
    {
        AutomationAssetName VariableName { get; }
    }
}
