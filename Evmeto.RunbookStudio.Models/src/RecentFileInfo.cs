/*
 * Recently opened file entry with its display name, path, runbook type, pin flag and access times.
 */
using Sqo.Attributes;
using System;
using System.IO;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Information about a recently opened file
    /// </summary>
    public sealed class RecentFileInfo
    {
        public RecentFileInfo(string filePath, RunbookType runbookType = RunbookType.GraphPowerShell, string name = null)
        {
            // Without a name, the file name is taken from the path; for example,
            // runbooks\Deploy.ps1 gives Deploy.ps1, and a null path gives a null name.
            Name = name ?? Path.GetFileName(filePath);
            FilePath = filePath;
            // Defaults to GraphPowerShell when no type is given.
            RunbookType = runbookType;
        }

        public RecentFileInfo() { }

        public int OID { get; set; }

        [Text]
        public string Name { get; set; }

        [Text]
        public string FilePath { get; set; }

        public RunbookType RunbookType { get; set; }

        public bool IsPinned { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public DateTimeOffset? LastOpened { get; set; }
    }
}
