namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The kinds of Runbook Studio licence.
    /// </summary>
    public enum RunbookStudioLicenseType
    {
        Eval,
        Client,
        Starter,
        ServerStandard,
        ServerEnterprise,
        Site
    }
}
