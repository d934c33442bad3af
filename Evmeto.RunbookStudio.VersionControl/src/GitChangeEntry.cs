namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// One file changed by a commit, compared with the commit's first parent.
    /// </summary>
    public sealed class GitChangeEntry
    {
        /// <summary>
        /// Repository-relative path.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Repository-relative path after the change.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Path before the change; differs from Path for a rename.
        /// </summary>
        public string OldPath { get; set; }

        /// <summary>
        /// Blob id after the change.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Blob id before the change.
        /// </summary>
        public string OldId { get; set; }

        /// <summary>
        /// False when the file does not exist after the change, as for a deletion.
        /// </summary>
        public bool Exists { get; set; }

        public GitChangeKind Status { get; set; }

        public override string ToString() => $"{Path} ({Status})";
    }
}
