/*
 * Keeps a keyed cache of the active repository's directories and files in step with the disk. The
 * constructor gives the base class a one-second interval, the team service and the Git client. The
 * base calls OnUpdate with the cache, which is keyed by FullPath through KeySelector. OnUpdate
 * walks the folder tree with ListFileSysteminfo and edits the cache so that only entries entering
 * or leaving the tree cause changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public sealed class GitFileService : GitUpdateServiceBase<GitFileSystemInfo>, IGitFileService
    {
        private readonly IFileService _fileService;

        /// <summary>
        /// One shared instance decides, in both directions of the diff in OnUpdate, when a cached
        /// entry and a listed entry count as the same.
        /// </summary>
        private static readonly FileSystemInfoComparer Comparer = new FileSystemInfoComparer();

        public GitFileService(ITeamService teamService, IFileService fileService, IGitClient gitClient)
            : base(TimeSpan.FromSeconds(1), teamService, gitClient)
        {
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        }

        protected override Func<GitFileSystemInfo, string> KeySelector() => fileSystemInfo => fileSystemInfo.FullPath;

        protected override void OnUpdate(ISourceCache<GitFileSystemInfo, string> cache)
        {
            try
            {
                var path = ActiveRepository?.Path;

                // With no active repository path, or a folder that no longer exists, the cache is
                // emptied rather than left showing the old tree.
                if (path.IsNullOrEmpty() || !_fileService.FolderExists(path))
                {
                    cache.Clear();
                    return;
                }

                var fileSystemInfos = ListFileSysteminfo(path);

                cache.Edit(updater =>
                {
                    // Example: the cache holds a and b, and the disk now has b and c; a is removed
                    // here, c is added below, and b is not touched.
                    var removables = updater.Items
                        .Except(fileSystemInfos, Comparer)
                        .ToList();

                    updater.Remove(removables);

                    var additional = fileSystemInfos
                        .Except(updater.Items, Comparer);

                    updater.AddOrUpdate(additional);
                });
            }
            catch (VersionControlException ex)
            {
                LogWarning("Failed to refresh repository file information. " + ex.Message);
            }
        }

        private static ICollection<GitFileSystemInfo> ListFileSysteminfo(string path)
        {
            var files = new List<GitFileSystemInfo>();
            var stack = new Stack<DirectoryInfo>();
            stack.Push(new DirectoryInfo(path));

            while (stack.Any()){
                var current = stack.Pop();

                // Walks depth-first with an explicit stack. Each non-hidden subdirectory is
                // recorded and pushed, so hidden folders and everything under them are skipped.
                // The root folder itself is never added as an entry.
                foreach(var subDir in current.GetDirectories(false).Where(x => !x.IsHidden()))
                {
                    files.Add(new GitFileSystemInfo(subDir));
                    stack.Push(subDir);
                }

                var filesInDirectory = current.GetFiles();

                files.AddRange(filesInDirectory.Select(x => new GitFileSystemInfo(x)));
            }

            return files;
        }
    }
}
