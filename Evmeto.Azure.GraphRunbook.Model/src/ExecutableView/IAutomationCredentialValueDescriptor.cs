/*
 * Value descriptor that refers to an automation credential asset by name.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IAutomationCredentialValueDescriptor : IValueDescriptor
    {
        AutomationAssetName CredentialName { get; }
    }
}
