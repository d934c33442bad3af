namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The kinds of integration module licence.
    /// </summary>
    public enum ModuleLicenseType
    {
        Evaluation,
        Secure,
        Subscription,
        Tenant
    }
}
