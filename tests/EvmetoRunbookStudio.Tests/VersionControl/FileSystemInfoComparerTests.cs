/*
 * Checks that FileSystemInfoComparer, applied to GitFileSystemInfo wrappers, treats full paths
 * that differ only in letter case as the same entry and gives them equal hash codes, while a file
 * and a folder stay apart. Only the original-case file is written to disk; the other-case path is
 * built without touching it.
 */
using System.IO;
using System.Linq;
using Evmeto.RunbookStudio.VersionControl;
using Xunit;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    public class FileSystemInfoComparerTests
    {
        [Fact]
        public void EntriesAreTheSameWhenTheirFullPathsDifferOnlyInCase()
        {
            using (var git = new GitSandbox())
            {
                git.Write("Runbooks/Start-Vm.ps1", "Start-AzVM");
                var file = new GitFileSystemInfo(new FileInfo(Path.Combine(git.WorkPath, "Runbooks", "Start-Vm.ps1")));
                var sameFileOtherCase = new GitFileSystemInfo(new FileInfo(Path.Combine(git.WorkPath, "RUNBOOKS", "start-vm.PS1")));
                var folder = new GitFileSystemInfo(new DirectoryInfo(Path.Combine(git.WorkPath, "Runbooks")));
                var comparer = new FileSystemInfoComparer();

                Assert.True(comparer.Equals(file, sameFileOtherCase));
                Assert.Equal(comparer.GetHashCode(file), comparer.GetHashCode(sameFileOtherCase));
                Assert.False(comparer.Equals(file, folder));
                Assert.True(folder.IsDirectory);
                // Three inputs collapse to two: the two case variants of the file count once, and
                // the folder stays separate.
                Assert.Equal(2, new[] { file, sameFileOtherCase, folder }.Distinct(comparer).Count());
            }
        }
    }
}
