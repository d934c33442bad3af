using System;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A Runbook Studio licence, read from a verified licence file.
    /// </summary>
    public sealed class RunbookStudioLicense
    {
        /// <summary>
        /// Gets or sets the licence type.
        /// </summary>
        public RunbookStudioLicenseType Type { get; set; }

        /// <summary>
        /// Gets or sets the device the licence is bound to: the hardware id of a client, the system id of a server.
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// Gets or sets the expiry date; null when the licence does not expire.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets the end of the evaluation period of an evaluation licence.
        /// </summary>
        public DateTime? EvaluationPeriodExpiryDate { get; set; }
    }
}
