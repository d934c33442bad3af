using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Compares working-directory entries by full path, ignoring case as Windows paths do.
    /// </summary>
    public sealed class FileSystemInfoComparer : IEqualityComparer<GitFileSystemInfo>
    {
        public bool Equals(GitFileSystemInfo x, GitFileSystemInfo y)
        {
            return string.Equals(x?.FullPath, y?.FullPath, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(GitFileSystemInfo obj)
        {
            return obj?.FullPath == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FullPath);
        }
    }
}
