/*
 * Wraps file, directory, clipboard and password-protected ZIP operations behind IFileService and
 * holds no state of its own, so each call stands alone apart from the filesystem and clipboard it
 * touches. Many methods catch SystemException and rethrow it as FileServiceException with the same
 * message and the original as inner exception. Others, such as CreateDirectory, DeleteFile,
 * ReadAllBytes, WriteAllBytes and the ZIP methods, let framework exceptions through unchanged. A
 * few methods build on each other: CopyDirectory recurses, MoveFile ensures its target folder
 * through CreateDirectory, CopyFilesToClipboard reads the old drop list through
 * GetFilesFromClipboard, and GetUniqueDirectoryName probes through DirectoryExisits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
 using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
 using Evmeto.RunbookStudio.Models;
 using Microsoft.Win32;
using Action = System.Action;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// The file service allows standard file I/O operations, with exceptions reworded and wrapped to provide a consistent interface.
    /// </summary>
    public class FileService : IFileService
    {
        /// <summary>
        /// Copies a directory and its contents. This is the C# equivalent of "cp -r"
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <param name="overwrite"></param>
        public void CopyDirectory(string sourceDirName, string destDirName, bool overwrite)
        {
            /* This code is adapted from the example on https://msdn.microsoft.com/en-us/library/bb762914(v=vs.110).aspx,
             * to add Overwrite parameter and correctly create the target dir.
             */
            try
            {
                // The argument checks sit inside the try, so their argument exceptions, being
                // SystemExceptions, also leave as FileServiceException.
                EnsureThat.Ensure.String.IsNotNullOrEmpty(sourceDirName, nameof(sourceDirName));
                EnsureThat.Ensure.String.IsNotNullOrEmpty(destDirName, nameof(destDirName));

                DirectoryInfo dirInfo = new DirectoryInfo(sourceDirName);

                if (!dirInfo.Exists)
                {
                    throw new FileServiceException($"Source directory does not exist or could not be found: {sourceDirName}");
                }

                // If the destination directory doesn't exist, create it.
                if (!Directory.Exists(destDirName))
                {
                    // CreateDirectory also builds any missing parents, so a deep destination
                    // works; an existing destination is merged into rather than cleared.
                    Directory.CreateDirectory(destDirName);
                }

                FileInfo[] files = dirInfo.GetFiles();

                foreach (FileInfo file in files)
                {
                    string destinationPath = Path.Combine(destDirName, file.Name);
                    // With overwrite false, a file already at the target makes CopyTo throw
                    // IOException, which is wrapped below; files copied before it stay in place.
                    file.CopyTo(destinationPath, overwrite);
                }

                // Files go first, then each subdirectory recurses with the same overwrite flag;
                // e.g. copying C:\a to C:\d copies C:\a\x.txt to C:\d\x.txt, then calls
                // CopyDirectory(C:\a\b, C:\d\b).
                DirectoryInfo[] childDirs = dirInfo.GetDirectories();
                foreach (DirectoryInfo childDir in childDirs)
                {
                    string destinationPath = Path.Combine(destDirName, childDir.Name);
                    CopyDirectory(childDir.FullName, destinationPath, overwrite);
                }
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }


        /// <summary>
        /// Copies a file to a new location. This is the C# equivalent of cp
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <param name="overWrite"></param>
        public void CopyFile(string sourcePath, string destinationPath, bool overWrite = false)
        {
            try
            {
                EnsureThat.Ensure.String.IsNotEmpty(sourcePath, nameof(sourcePath));
                EnsureThat.Ensure.String.IsNotEmpty(destinationPath, nameof(destinationPath));

                // GetDirectoryName returns null for a root path, hence the check; otherwise the
                // target's folder chain is created so File.Copy does not fail on a missing parent
                // folder.
                string directory = Path.GetDirectoryName(destinationPath);

                if (directory != null)
                {
                    Directory.CreateDirectory(directory);
                }

                // File.Copy throws IOException when the target exists and overWrite is false; its
                // message is kept in the wrapper.
                File.Copy(sourcePath, destinationPath, overWrite);
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }

        /// <summary>
        /// Places a list of file paths on the clipboard
        /// </summary>
        /// <param name="paths"></param>
        /// <returns>List of files already in clipboard</returns>
        public IList<string> CopyFilesToClipboard(IEnumerable<string> paths)
        {
            EnsureThat.Ensure.Any.IsNotNull(paths, nameof(paths));
            // The current drop list is read before it is replaced and is returned, so the caller
            // gets what was there before, or an empty list when the clipboard held no file drop.
            var existing = GetFilesFromClipboard();

            System.Collections.Specialized.StringCollection newPaths = new System.Collections.Specialized.StringCollection();

            foreach (var path in paths)
            {
                newPaths.Add(path);
            }
            // SetFileDropList replaces the whole clipboard contents, not only earlier file drops,
            // and throws ArgumentException when the collection is empty; like the other WPF
            // clipboard calls here it needs an STA thread.
            System.Windows.Clipboard.SetFileDropList(newPaths);
            return existing;
        }


        /// <summary>
        /// Copies a BitmapSource to the clipboard
        /// </summary>
        /// <param name="image"></param>
        public void CopyImageToClipboard(BitmapSource image)
        {
            System.Windows.Clipboard.SetImage(image);
        }


        public void CopyTextToClipboard(string text)
        {
            EnsureThat.Ensure.String.IsNotNull(text, nameof(text));
            System.Windows.Clipboard.SetText(text);
        }

        /// <summary>
        /// Creates a directory and any parent directories. This is the C# equivalent of mkdir -p.
        /// Will not overwrite an existing directory
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            EnsureThat.Ensure.String.IsNotEmpty(path, nameof(path));
            // Unlike most methods here, this one does not wrap framework exceptions; an existing
            // directory is left as is and raises no error.
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Only SecurityException and IOException are wrapped; other failures, such as
        /// UnauthorizedAccessException or an invalid path argument, reach the caller unchanged. The
        /// caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess)
        {
            try
            {
                return new FileStream(path, fileMode, fileAccess);
            }
            catch (SecurityException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
            catch (IOException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }


        /// <summary>
        /// Writes a one-entry, password-protected archive: FileMode.Create replaces any file
        /// already at filePath, and data is streamed into the single entry named entryName.
        /// </summary>
        public void CreateSecureZipFile(byte[] data, string entryName, string filePath, SecureString password)
        {
            /*
             * For more about ZIP64 and naming conventions see https://github.com/icsharpcode/SharpZipLib/wiki/Zip-Samples#zip64-introduction
             */ 
            using (FileStream zipFile = new FileStream(filePath, FileMode.Create))
            {
                using (var zipStream = new ZipOutputStream(zipFile))
                {
                    // The password must be on the stream before PutNextEntry, because SharpZipLib
                    // marks an entry as encrypted when the entry is opened.
                    zipStream.Password = password.ConvertToUnsecureString(); 

                    // The entry timestamp takes the current UTC time, not local time.
                    ZipEntry zipEntry = new ZipEntry(entryName)
                    {
                        DateTime = DateTime.UtcNow
                    };

                    zipStream.PutNextEntry(zipEntry);

                    using (var dataStream = new MemoryStream(data))
                    {
                        // Data is copied in 4096-byte chunks; CloseEntry finishes the entry, and
                        // disposing the ZIP stream afterwards writes the archive's central
                        // directory.
                        StreamUtils.Copy(dataStream, zipStream, new byte[4096]);
                        zipStream.CloseEntry();
                    }
                }
            }
        }

        /// <summary>
        /// Creates a directory in the user's temp directory, and returns its path
        /// </summary>
        /// <returns></returns>
        public string CreateTempDirectory()
        {
            // GetRandomFileName yields a random name, so each call gets a fresh folder under the
            // user's temp path; CreateDirectory would not fail even if the name existed. The
            // caller must delete the folder.
            var tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        public string CreateTempFile()
        {
            // GetTempFileName creates an empty file on disk and returns its full path, unlike
            // NewTempFilePath, which only builds a path.
            return Path.GetTempFileName();
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            try
            {
                // The argument check's exception is not among the caught types and passes through
                // unwrapped.
                EnsureThat.Ensure.String.IsNotNullOrEmpty(path, nameof(path));
                // With recursive false, a non-empty directory makes Directory.Delete throw
                // IOException; a missing directory throws DirectoryNotFoundException, also an
                // IOException, so both are wrapped.
                Directory.Delete(path, recursive);
            }
            catch (IOException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }

        public void DeleteFile(string filePath)
        {
            // A missing file is a silent no-op; errors from File.Delete, such as a locked file,
            // are not wrapped.
            if (FileExists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Same check as FolderExists; GetUniqueDirectoryName goes through this one.
        /// </summary>
        public bool DirectoryExisits(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Opens a ZIP archive using a password and returns the contents of the named entry. This is the C# equivalent of unzip
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="entryName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public byte[] ExtractArchiveWithPassword(string filePath, string entryName, SecureString password)
        {
            using (var fileStream = File.OpenRead(filePath))
            using (var zipStream = new ZipInputStream(fileStream))
            {
                // Set before the first GetNextEntry so that encrypted entries are decrypted as
                // they are read.
                zipStream.Password = password.ConvertToUnsecureString();

                ZipEntry theEntry;
                // Entries are read in archive order, and the first whose name matches entryName
                // ignoring case wins; e.g. "Data.json" matches an entry stored as "data.json".
                while ((theEntry = zipStream.GetNextEntry()) != null)
                {
                    if (theEntry.Name.Equals(entryName, StringComparison.OrdinalIgnoreCase))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            // After GetNextEntry the stream yields only the current entry's
                            // decompressed bytes, so CopyTo stops at the end of that entry.
                            zipStream.CopyTo(memoryStream);
                            return memoryStream.ToArray();
                        }
                    }
                }
            }

            // When no entry matches, an empty array is returned, which a caller cannot tell apart
            // from an empty entry; failures such as a missing archive are not wrapped.
            return Array.Empty<byte>();
        }



        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        // File and folder handling
        public bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public IEnumerable<string> GetAllDirectories(string path)
        {
            var directoryInfo = new DirectoryInfo(path);

            // Directories for which the IsHidden extension returns true are dropped and full paths
            // are returned; the where and select run lazily, each time the result is enumerated.
            var explorerDirectories = (
                    from x in directoryInfo.GetAllDirectories()
                    where x.IsHidden() == false
                    select x.FullName
                );

            return explorerDirectories;
        }

        public IEnumerable<string> GetAllFiles(string path, string searchPath = null, bool recursive = false)
        {
            var searchOption = recursive 
                ? SearchOption.AllDirectories 
                : SearchOption.TopDirectoryOnly;

            // A null searchPath means every file. GetFiles builds its array when the query is
            // created, so a missing or unreadable folder throws here, unwrapped, while the
            // projection to full paths is deferred.
            var fileNames = (
                    from x in new DirectoryInfo(path).GetFiles(searchPath ?? "*", searchOption)
                    select x.FullName
                );

            return fileNames;
        }

        public string GetClipboardText()
        {
            return System.Windows.Clipboard.GetText();
        }

        public IList<string> GetFilesFromClipboard()
        {
            // Without a file drop list on the clipboard an empty list is returned rather than
            // null.
            if (!System.Windows.Clipboard.ContainsFileDropList())
                return new List<string>();

            // GetFileDropList returns a non-generic StringCollection, hence the Cast before
            // ToList.
            return System.Windows.Clipboard.GetFileDropList()
                .Cast<string>()
                .ToList();
        }

        public DateTime GetLastAccessTime(string path)
        {
            // File.GetLastAccessTime reports local time and, for a path that does not exist,
            // returns a fixed early date instead of throwing.
            return File.GetLastAccessTime(path);
        }

        public DateTime GetLastWriteTime(string path)
        {
            // Same local-time and missing-path behaviour as GetLastAccessTime.
            return File.GetLastWriteTime(path);
        }

        public IEnumerable<string> GetNormalFiles(string path, bool recursive = false)
        {
            var searchOption = recursive 
                ? SearchOption.AllDirectories 
                : SearchOption.TopDirectoryOnly;

            var directoryInfo = new DirectoryInfo(path);

            // Keeps the files for which the IsNormal extension returns false and returns their
            // full paths; the filter runs when the result is enumerated.
            var fileNames = (
                    from x in directoryInfo.GetFiles("*", searchOption)
                    where x.IsNormal() == false
                    select x.FullName
                );

            return fileNames;
        }

        public IEnumerable<string> GetTopDirectoriesOnly(string path)
        {
            var directoryInfo = new DirectoryInfo(path);

            // Like GetAllDirectories, but over the result of the GetTopDirectoryOnly extension.
            var explorerDirectories = (
                    from x in directoryInfo.GetTopDirectoryOnly()
                    where x.IsHidden() == false
                    select x.FullName
                );

            return explorerDirectories;
        }

        public string GetUniqueDirectoryName(string path)
        {
            // A path that is not in use is returned unchanged; otherwise a counter suffix is tried
            // from 1 upward.
            if (!DirectoryExisits(path))
                return path;

            int i = 1;

            var dir = Path.GetDirectoryName(path) ?? string.Empty;
            // The part after the last dot is dropped from the base name, e.g. a folder "Run.v2" is
            // retried as "Run (1)".
            var filename = Path.GetFileNameWithoutExtension(path);

            var newPath = Path.Combine(dir, $"{filename} ({i})");
            // E.g. if C:\work\Run and C:\work\Run (1) both exist, the loop ends with C:\work\Run
            // (2). Nothing is created, so the name is only known to be free at the moment of the
            // check.
            while (DirectoryExisits(newPath))
            {
                i++;
                newPath = Path.Combine(dir, $"{filename} ({i})");
            }

            return newPath;
        }

        public bool IsDirectoryEmpty(string path)
        {
            EnsureThat.Ensure.String.IsNotNullOrEmpty(path, nameof(path));

            // EnumerateFileSystemEntries is lazy and Any stops at the first file or folder, so a
            // large directory is not listed in full; a missing directory throws, unwrapped.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }


        /// <summary>
        /// Moves a directory with subdirectories and files
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        public void MoveDirectory(string sourceDirName, string destDirName, bool overwrite = false)
        {
            try
            {
                EnsureThat.Ensure.String.IsNotNullOrEmpty(sourceDirName, nameof(sourceDirName));
                EnsureThat.Ensure.String.IsNotNullOrEmpty(destDirName, nameof(destDirName));

                if (!Directory.Exists(sourceDirName))
                {
                    throw DirectoryDoesNotExistException(sourceDirName);
                }

                if (!overwrite)
                {
                    // Without overwrite, a plain Directory.Move is used, which fails if
                    // destDirName already exists or lies on another volume.
                    Directory.Move(sourceDirName, destDirName);
                    return;
                }

                // With overwrite, the source tree is merged into the destination by hand: a stack
                // of (source, destination) pairs is walked depth first, creating folders and
                // moving files one at a time.
                var stack = new Stack<(string sourceDirName, string destDirName)>();
                stack.Push((sourceDirName, destDirName));

                // Once the stack is empty, only empty folders remain under the source, and the
                // whole source tree is then deleted recursively.
                while (stack.Any())
                {
                    var (current, destination) = stack.Pop();
                    
                    // Create the destination directory
                    Directory.CreateDirectory(destination);

                    // Move all files in the current directory to the destination directory
                    foreach (var file in Directory.GetFiles(current, "*", SearchOption.TopDirectoryOnly))
                    {
                        var fileName = Path.GetFileName(file);

                        if (string.IsNullOrEmpty(fileName))
                        {
                            continue;
                        }

                        var destFilePath = Path.Combine(destination, fileName);

                        // A same-named file at the target is deleted first, because this File.Move
                        // overload does not overwrite; files that exist only at the target are
                        // kept.
                        if (File.Exists(destFilePath))
                        {
                            File.Delete(destFilePath);
                        }

                        File.Move(file, destFilePath);
                    }

                    // Add subdirectories to the stack for further processing
                    foreach (var subDir in Directory.GetDirectories(current, "*", SearchOption.TopDirectoryOnly))
                    {
                        // Each child's destination mirrors its name, e.g. C:\src\a under
                        // destination D:\dst becomes D:\dst\a.
                        stack.Push((subDir, Path.Combine(destination, Path.GetFileName(subDir))));
                    }
                }

                // Delete the original folder
                Directory.Delete(sourceDirName, true);
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }


        /// <summary>
        /// Moves a file to a new location. This is the C# equivalent of mv
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <param name="overWrite"></param>
        /// <returns>bool representing whether the file was moved or not</returns>
        public bool MoveFile(string sourcePath, string destinationPath, bool overWrite = false)
        {
            try
            {
                EnsureThat.Ensure.String.IsNotEmpty(sourcePath, nameof(sourcePath));
                EnsureThat.Ensure.String.IsNotEmpty(destinationPath, nameof(destinationPath));

                // An existing target returns false when overWrite is off, leaving both files
                // untouched; with overWrite it is deleted first, because File.Move does not
                // replace files.
                if (File.Exists(destinationPath))
                {
                    // File.Move will throw an identical exception to the actual file operation (IOException: Cannot create because it already exists)
                    // bypass
                    if (overWrite)
                    {
                        File.Delete(destinationPath);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Only a new target gets its folder chain created, through this class's
                    // CreateDirectory; its failures are caught below and wrapped.
                    var directory = Path.GetDirectoryName(destinationPath);
                    CreateDirectory(directory);
                }
                File.Move(sourcePath, destinationPath);
                return true;
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }

        /// <summary>
        /// Creates a filepath in the user's temp directory
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public string NewTempFilePath(string ext)
        {
            // Only a path is built and no file is created; the Guid keeps names unique, and ext is
            // passed through EnsureStartsWith with a dot before being appended.
            return Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}{ext.EnsureStartsWith(".")}");
        }

        public void OpenFolderLocation(string path)
        {
            // This first check is outside the try, so an empty path raises the argument exception
            // unwrapped.
            EnsureThat.Ensure.String.IsNotNullOrEmpty(path, nameof(path));

            try
            {
                EnsureThat.Ensure.String.IsNotNullOrEmpty(path, nameof(path));
                // Process.Start returns once explorer is launched without waiting for it; a launch
                // failure is a SystemException and is wrapped.
                System.Diagnostics.Process.Start("explorer", path);
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }
        public byte[] ReadAllBytes(string path)
        {
            // No argument check or wrapping; framework exceptions reach the caller.
            return File.ReadAllBytes(path);
        }

        public string ReadAllText(string path)
        {
            // Whitespace-only paths are rejected too; File.ReadAllText detects the encoding from a
            // byte order mark and otherwise reads UTF-8.
            EnsureThat.Ensure.String.IsNotEmptyOrWhiteSpace(path, nameof(path));
            return File.ReadAllText(path);
        }

        public async Task<string> ReadContentFileAsync(Uri uri)
        {
            // GetContentStream resolves a pack URI against the application's content files; a null
            // result yields an empty string rather than an exception.
            var resourceInfo = Application.GetContentStream(uri);
            if (resourceInfo == null)
            {
                return string.Empty;
            }

            // Disposing the reader also disposes the resource stream.
            using (var reader = new StreamReader(resourceInfo.Stream))
            {
                return await reader.ReadToEndAsync();
            }
        }

        public string ReadFirstLine(string path)
        {
            EnsureThat.Ensure.String.IsNotNullOrEmpty(path, nameof(path));
            // ReadLines reads lazily, so only the first line is read; an empty file gives an empty
            // string rather than null.
            return File.ReadLines(path).FirstOrDefault() ?? string.Empty;
        }


        public void RenameDirectory(string directory, string newName)
        {
            EnsureThat.Ensure.String.IsNotEmpty(directory, nameof(directory));
            // These checks run before the try, so their exceptions are not wrapped.
            EnsureThat.Ensure.String.IsNotNullOrEmpty(newName, nameof(newName));

            try
            {
                var directoryInfo = new DirectoryInfo(directory);

                if (!directoryInfo.Exists)
                {
                    throw DirectoryDoesNotExistException(directory);
                }

                var existingTitle = directoryInfo.Name;

                // An exact, case-sensitive match means there is nothing to do.
                if (existingTitle.Equals(newName, StringComparison.Ordinal))
                {
                    // No change
                    return;
                }

                // A root directory has no parent and cannot be renamed this way.
                var parent = directoryInfo.Parent ?? throw ParentDirectoryNullException();

                var destinationPath = Path.Combine(parent.FullName, newName);

                // A change only in letter case, e.g. "runbooks" to "Runbooks", goes through a
                // random temporary name in the same parent, because the case-insensitive Windows
                // file system treats a direct move as a move onto itself.
                if (existingTitle.Equals(newName, StringComparison.OrdinalIgnoreCase))
                {
                    var tempPath = Path.Combine(parent.FullName, Path.GetRandomFileName());
                    // The folder is flagged Hidden while it carries the temporary name; if a move
                    // throws, the flag stays set.
                    directoryInfo.Attributes |= FileAttributes.Hidden;

                    // MoveTo updates directoryInfo to its new location, so the second move and the
                    // attribute reset apply to the moved folder.
                    directoryInfo.MoveTo(tempPath);
                    directoryInfo.MoveTo(destinationPath);

                    directoryInfo.Attributes &= ~FileAttributes.Hidden;
                    return;
                }

                directoryInfo.MoveTo(destinationPath);
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }

        public void RenameFile(string sourceFileName, string newName)
        {
            EnsureThat.Ensure.String.IsNotEmpty(sourceFileName, nameof(sourceFileName));
            EnsureThat.Ensure.String.IsNotNullOrEmpty(newName, nameof(newName));

            try
            {
                var fileInfo = new FileInfo(sourceFileName);

                if (!fileInfo.Exists)
                {
                    throw FileDoesNotExistException(sourceFileName);
                }

                var existingTitle = fileInfo.Name;

                if (existingTitle.Equals(newName, StringComparison.Ordinal))
                {
                    // No change
                    return;
                }
                
                var parent = fileInfo.DirectoryName ?? throw ParentDirectoryNullException();

                var destinationPath = Path.Combine(parent, newName);

                // Same two-step, case-only rename as RenameDirectory with the Hidden flag around
                // it; FileInfo.MoveTo also updates fileInfo's path between the moves.
                if (existingTitle.Equals(newName, StringComparison.OrdinalIgnoreCase))
                {
                    var tempPath = Path.Combine(parent, Path.GetRandomFileName());
                    fileInfo.Attributes |= FileAttributes.Hidden;

                    fileInfo.MoveTo(tempPath);
                    fileInfo.MoveTo(destinationPath);

                    fileInfo.Attributes &= ~FileAttributes.Hidden;
                    return;
                }

                fileInfo.MoveTo(destinationPath);
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            // Creates or overwrites the file; the folder must already exist, and exceptions are
            // not wrapped.
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Writes the content to the path. Overwrites any existing content
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        public void WriteAllText(string path, string content)
        {
            try
            {
                EnsureThat.Ensure.String.IsNotNullOrEmpty(path, nameof(path));
                EnsureThat.Ensure.String.IsNotNull(content, nameof(content));

                // An empty content string is allowed and leaves an empty file; the text replaces
                // any existing content, is written as UTF-8 without a byte order mark, and needs
                // an existing folder.
                File.WriteAllText(path, content);
            }
            catch (SystemException exception)
            {
                throw new FileServiceException(exception.Message, exception);
            }
        }
        /// <summary>
        /// These helpers return the exception rather than throw it, so callers can write throw
        /// Helper() or use them after ?? throw.
        /// </summary>
        private static FileServiceException FileDoesNotExistException(string path)
        {
            return new FileServiceException($"The file does not exist or could not be found: {path}");
        }

        private static FileServiceException ParentDirectoryNullException()
        {
            return new FileServiceException("Parent directory is not defined.");
        }

        private static FileServiceException DirectoryDoesNotExistException(string path)
        {
            return new FileServiceException($"The directory does not exist or could not be found: {path}");
        }
    }
}
