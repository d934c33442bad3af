using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The test job of a runbook's draft.
    /// </summary>
    public sealed class RunbookTestJob
    {
        /// <summary>
        /// Gets or sets the time the job was created.
        /// </summary>
        public DateTimeOffset? CreateTime { get; set; }

        /// <summary>
        /// Gets or sets the time the job was last modified.
        /// </summary>
        public DateTimeOffset? LastModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the time the job's status last changed.
        /// </summary>
        public DateTimeOffset? LastStatusModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the time the job started.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the parameters the job was started with.
        /// </summary>
        public IDictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Gets or sets the job status.
        /// </summary>
        public JobStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the status details.
        /// </summary>
        public string StatusDetails { get; set; }

        /// <summary>
        /// Gets or sets the exception the job ended with.
        /// </summary>
        public string Exception { get; set; }
    }
}
