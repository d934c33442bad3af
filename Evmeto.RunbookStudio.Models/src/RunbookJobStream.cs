using System;
using System.Collections.Generic;
using EnsureThat;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// One record that a job wrote to one of its streams.
    /// </summary>
    public sealed class RunbookJobStream
    {
        /// <summary>
        /// Compares streams by their <see cref="JobStreamId"/>.
        /// </summary>
        public static readonly IEqualityComparer<RunbookJobStream> JobStreamIdComparer = new JobStreamIdEqualityComparer();

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookJobStream"/> class.
        /// </summary>
        /// <param name="jobStreamId">The stream record's id.</param>
        public RunbookJobStream(string jobStreamId)
        {
            JobStreamId = Ensure.String.IsNotNullOrEmpty(jobStreamId, nameof(jobStreamId));
        }

        /// <summary>
        /// Gets the stream record's id.
        /// </summary>
        public string JobStreamId { get; }

        /// <summary>
        /// Gets or sets the stream the record was written to.
        /// </summary>
        public JobStreamType StreamType { get; set; }

        /// <summary>
        /// Gets or sets the full text of the record.
        /// </summary>
        public string StreamText { get; set; }

        /// <summary>
        /// Gets or sets the summary of the record.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets the time the record was written.
        /// </summary>
        public DateTimeOffset? CreateTime { get; set; }

        /// <inheritdoc />
        public override string ToString() => $"{StreamType}: {Summary ?? StreamText}";

        private sealed class JobStreamIdEqualityComparer : IEqualityComparer<RunbookJobStream>
        {
            public bool Equals(RunbookJobStream x, RunbookJobStream y) => string.Equals(x?.JobStreamId, y?.JobStreamId, StringComparison.Ordinal);

            public int GetHashCode(RunbookJobStream obj) => obj?.JobStreamId.GetHashCode() ?? 0;
        }
    }
}
