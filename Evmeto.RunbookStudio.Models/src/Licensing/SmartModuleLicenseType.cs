/*
 * Lists four smart module license kinds, numbered zero to three in declaration order.
 */
namespace Evmeto.RunbookStudio.Models.Licensing
{
    public enum SmartModuleLicenseType
    {
        Evaluation,
        Secure,
        Subscription,
        Tenant,
    }
}
