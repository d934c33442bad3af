/*
 * Value descriptor that refers to an automation certificate asset by name.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IAutomationCertificateValueDescriptor : IValueDescriptor
    {
        AutomationAssetName CertificateName { get; }
    }
}
