/*
 * Creates a git repository in a new temp folder through LibGit2Sharp, checks that the returned
 * path is a valid repository, then deletes the folder and its contents.
 */
using System.IO;
using LibGit2Sharp;
using Xunit;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    public class LibGit2SharpLoadTests
    {
        [Fact]
        public void TheNativeLibraryLoadsAndInitialisesARepository()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.True(Repository.IsValid(Repository.Init(path)));
            Directory.Delete(path, true);
        }
    }
}
