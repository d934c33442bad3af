using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// One file version in the index: the blob id and the repository-relative path.
    /// </summary>
    public sealed class GitIndexEntry
    {
        public GitIndexEntry(string id, string path)
        {
            Id = Ensure.String.IsNotNullOrEmpty(id, nameof(id));
            Path = Ensure.String.IsNotNullOrEmpty(path, nameof(path));
        }

        /// <summary>
        /// Blob id of the file content.
        /// </summary>
        public string Id { get; }

        public string Path { get; }

        public override string ToString() => Path;
    }
}
