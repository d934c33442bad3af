/*
 * Lists the kinds of source a value can be drawn from, each member carrying a readable label
 * through the DescriptionAttribute from System.ComponentModel.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// NotConfigured is the first member and so has value zero, making it what
    /// default(DataSourceType) and any unset field of this type hold.
    /// </summary>
    public enum DataSourceType
    {
        [Description("Not configured")]
        NotConfigured,
        [Description("Activity output")]
        ActivityOutput,
        [Description("Certificate asset")]
        CertificateAsset,
        [Description("Connection asset")]
        ConnectionAsset,
        [Description("Constant")]
        ConstantValue,
        [Description("Credential asset")]
        CredentialAsset,
        /// <summary>
        /// Empty-string and null constants have their own members apart from ConstantValue.
        /// </summary>
        [Description("Empty string")]
        EmptyStringConstantValue,
        [Description("Null")]
        NullConstantValue,
        [Description("Runbook input")]
        RunbookParameter,
        [Description("PowerShell expression")]
        PowerShellExpression,
        [Description("Variable asset")]
        VariableAsset,
        [Description("Retry data")]
        RetryData
    }
}
