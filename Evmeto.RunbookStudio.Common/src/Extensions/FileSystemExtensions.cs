using System.IO;
using EnsureThat;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Folder listings and attribute checks for files and folders.
    /// </summary>
    public static class FileSystemExtensions
    {
        /// <summary>
        /// The subfolders, with all folders beneath them too when recursive is set.
        /// </summary>
        public static DirectoryInfo[] GetDirectories(this DirectoryInfo directory, bool recursive)
        {
            Ensure.Any.IsNotNull(directory, nameof(directory));

            return directory.GetDirectories("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public static DirectoryInfo[] GetAllDirectories(this DirectoryInfo directory)
        {
            return directory.GetDirectories(true);
        }

        public static DirectoryInfo[] GetTopDirectoryOnly(this DirectoryInfo directory)
        {
            return directory.GetDirectories(false);
        }

        public static bool IsHidden(this FileSystemInfo info)
        {
            Ensure.Any.IsNotNull(info, nameof(info));

            return (info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
        }

        /// <summary>
        /// True only when the entry carries the Normal attribute, which Windows sets on files
        /// that have no other attribute.
        /// </summary>
        public static bool IsNormal(this FileSystemInfo info)
        {
            Ensure.Any.IsNotNull(info, nameof(info));

            return (info.Attributes & FileAttributes.Normal) == FileAttributes.Normal;
        }
    }
}
