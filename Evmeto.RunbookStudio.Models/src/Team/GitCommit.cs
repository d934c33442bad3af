using System;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A commit as listed in the history.
    /// </summary>
    public sealed class GitCommit
    {
        /// <summary>
        /// Full commit id (SHA-1).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Id of the first parent; null for a root commit.
        /// </summary>
        public string ParentId { get; set; }

        public string CommittedBy { get; set; }

        public string CommitterEmail { get; set; }

        public DateTimeOffset CommittedOn { get; set; }

        /// <summary>
        /// First line of the message.
        /// </summary>
        public string ShortMessage { get; set; }

        public string Message { get; set; }

        public override string ToString() => Id == null ? ShortMessage : $"{Id.GetShortCommitId()} {ShortMessage}";
    }
}
