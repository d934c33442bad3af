/*
 * Value descriptor that refers to an automation connection asset by name.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IAutomationConnectionValueDescriptor : IValueDescriptor
    {
        AutomationAssetName ConnectionName { get; }
    }
}
