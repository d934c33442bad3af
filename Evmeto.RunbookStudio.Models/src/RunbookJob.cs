using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Runbook job
    /// </summary>
    public sealed class RunbookJob : CloudResource
    {
        /// <summary>
        /// Uses the parameterless base constructor. The inherited Id stays Guid.Empty and
        /// SyncStatus keeps the enum default, so JobId is the job's identity.
        /// </summary>
        public RunbookJob(Guid jobId)
        {
            JobId = jobId;
        }

        public string AutomationAccountName { get; set; }

        public Guid SubscriptionId { get; set; }

        public string ResourceGroupName { get; set; }

        /// <summary>
        /// Get-only and set only here. With no parameterless constructor, a serializer must go
        /// through this constructor.
        /// </summary>
        public Guid JobId { get; }

        /// <summary>
        /// "D" format: 32 lowercase hex digits grouped 8-4-4-4-12 with hyphens and no braces.
        /// </summary>
        public string JobName { get { return JobId.ToString("D"); } }

        /// <summary>
        /// Time when the job was created
        /// </summary>
        public DateTimeOffset CreationTime { get; set; }

        /// <summary>
        /// Last time when a job was updated
        /// </summary>
        public DateTimeOffset? LastModifiedTime { get; set; }

        /// <summary>
        /// Last time when a job status was modified
        /// </summary>
        public DateTimeOffset? LastStatusModifiedTime { get; set; }

        /// <summary>
        /// Time when the job completed
        /// </summary>
        public DateTimeOffset? EndTime { get; set; }

        /// <summary>
        /// Exception thrown by the job
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Job parameters
        /// </summary>
        public IDictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Time when the job was started
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <summary>
        /// Job status
        /// </summary>
        public JobStatus Status { get; set; }

        /// <summary>
        /// Job provisioning state
        /// </summary>
        public JobProvisioningState? ProvisioningState { get; set; }

        /// <summary>
        /// Status details
        /// </summary>
        public string StatusDetails { get; set; }

        public string RunbookName { get; set; }

        public string RunOn { get; set; }

        public string StartedBy { get; set; }

        public override string ToString()
        {
            return JobId.ToString("D");
        }
    }
}
