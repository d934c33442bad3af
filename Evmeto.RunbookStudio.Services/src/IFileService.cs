/*
 * Contract wrapping file system, temp file, zip and clipboard operations, so callers can use them
 * without touching the file system or clipboard directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Evmeto.RunbookStudio.Services
{
    public interface IFileService
    {
        /// <summary>
        /// Overwriting is off unless overWrite is passed as true.
        /// </summary>
        void CopyFile(string sourcePath, string destinationPath, bool overWrite = false);

        void CopyTextToClipboard(string text);

        void CreateDirectory(string path);

        Stream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess);

        string CreateTempFile();

        void DeleteFile(string filePath);

        /// <summary>
        /// DirectoryExisits and FolderExists both take a path and return a bool.
        /// </summary>
        bool DirectoryExisits(string path);

        /// <summary>
        /// Returns the bytes of a single named entry from a password-protected archive.
        /// </summary>
        byte[] ExtractArchiveWithPassword(string filePath, string entryName, SecureString password);

        bool FileExists(string path);

        bool FolderExists(string path);

        System.DateTime GetLastAccessTime(string path);

        System.DateTime GetLastWriteTime(string path);

        bool IsDirectoryEmpty(string path);

        /// <summary>
        /// Unlike CopyFile, this reports its outcome as a bool.
        /// </summary>
        bool MoveFile(string sourcePath, string destinationPath, bool overWrite = false);

        /// <summary>
        /// Takes an extension and returns a path, while CreateTempFile takes no arguments.
        /// </summary>
        string NewTempFilePath(string ext);

        byte[] ReadAllBytes(string path);

        string ReadAllText(string path);

        Task<string> ReadContentFileAsync(System.Uri uri);

        void OpenFolderLocation(string path);

        void WriteAllBytes(string path, byte[] bytes);

        void WriteAllText(string path, string content);

        string ReadFirstLine(string path);

        string CreateTempDirectory();

        void DeleteDirectory(string path, bool recursive);

        void CopyDirectory(string sourceDirName, string destDirName, bool overwrite);

        string GetClipboardText();

        IEnumerable<string> GetAllDirectories(string path);

        IEnumerable<string> GetTopDirectoriesOnly(string path);

        /// <summary>
        /// The listing is non-recursive unless recursive is true.
        /// </summary>
        IEnumerable<string> GetNormalFiles(string path, bool recursive = false);

        string GetUniqueDirectoryName(string path);

        /// <summary>
        /// The search pattern defaults to null and the listing to non-recursive.
        /// </summary>
        IEnumerable<string> GetAllFiles(string path, string searchPath=null, bool recursive = false);

        /// <summary>
        /// Returns a list of strings for the given paths.
        /// </summary>
        IList<string> CopyFilesToClipboard(IEnumerable<string> paths);

        IList<string> GetFilesFromClipboard();

        /// <summary>
        /// Overwrite defaults to false here as well.
        /// </summary>
        void MoveDirectory(string sourceDirName, string destDirName, bool overwrite = false);

        void RenameDirectory(string sourceDirectoryName, string newName);

        void RenameFile(string sourceFileName, string newName);

        void CopyImageToClipboard(BitmapSource image);

        /// <summary>
        /// Writes the data as one named entry in a zip file protected by the SecureString password.
        /// </summary>
        void CreateSecureZipFile(byte[] data, string entryName, string filePath, SecureString password);
    }
}
