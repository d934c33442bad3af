using System.IO;

using EnsureThat;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// A file or folder of the working directory, read once. DirectoryName is the full path of
    /// the containing folder, so it equals the FullPath of the parent's entry.
    /// </summary>
    public sealed class GitFileSystemInfo
    {
        public GitFileSystemInfo(FileSystemInfo info)
        {
            Ensure.Any.IsNotNull(info, nameof(info));

            Name = info.Name;
            FullPath = info.FullName;
            switch (info)
            {
                case DirectoryInfo directory:
                    IsDirectory = true;
                    DirectoryName = directory.Parent?.FullName;
                    break;
                case FileInfo file:
                    DirectoryName = file.DirectoryName;
                    break;
            }
        }

        public string Name { get; }

        public string FullPath { get; }

        public string DirectoryName { get; }

        public bool IsDirectory { get; }

        public override string ToString() => FullPath;
    }
}
