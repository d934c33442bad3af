/*
 * Drives GitClient end to end against real repositories that GitSandbox builds. One test takes a
 * new local repository through staging, commits, branches, a fast-forward merge, tags and a stash
 * round trip. Another pushes to the sandbox's bare origin and pulls into a second clone. A third
 * checks the exception messages for a missing repository, path, blob, branch and remote, and the
 * last expects a conflicting revert to give no commit. In each test the client is disposed before
 * the sandbox deletes its folder.
 */
using System.IO;
using System.Linq;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using LibGit2Sharp;
using Xunit;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    /// <summary>
    /// GitClient's jobs that never reach its IFileService (which names WPF types): the client is
    /// made without one. Clone's destination check and the merge-head reading go through it and
    /// are not run here.
    /// </summary>
    public class GitClientTests
    {
        /// <summary>
        /// Signature source for every commit, merge, tag, stash and pull in this class.
        /// </summary>
        private static readonly GitProfile Jane = new GitProfile("Work", "Jane Doe", "jane@contoso.com");

        [Fact]
        public void InitStageCommitBranchMergeTagStashAndHistoryRunOnARepository()
        {
            using (var git = new GitSandbox())
            using (var client = new GitClient(null))
            {
                // Init creates the repository under the sandbox root, next to origin.git and work,
                // and names the model after the folder.
                var repository = client.Init(Path.Combine(git.Root, "flows"));
                Assert.Equal("flows", repository.Name);
                File.WriteAllText(Path.Combine(repository.Path, "Start-Vm.ps1"), "Start-AzVM");

                Assert.Equal(GitFileStatus.Untracked, client.RetrieveStatus(repository).Single().Status);
                client.Stage(repository, "Start-Vm.ps1");
                client.Commit(repository, Jane, "Add Start-Vm");
                var first = client.GetLastCommit(repository).Value;
                Assert.Equal("Jane Doe", first.CommittedBy);
                // After the commit the same single entry reads Unaltered, so RetrieveStatus also
                // lists tracked files that have no changes.
                Assert.Equal(GitFileStatus.Unaltered, client.RetrieveStatus(repository).Single().Status);

                // The starting branch is recorded here so it can be found again by its friendly
                // name, without the test hard-coding that name.
                var main = client.ListBranches(repository).Single(x => x.IsHead);
                var feature = client.Checkout(repository, client.CreateBranch(repository, "feature"));
                Assert.True(feature.IsHead);
                File.WriteAllText(Path.Combine(repository.Path, "Start-Vm.ps1"), "Start-AzVM -NoWait");
                client.StageAll(repository);
                client.Commit(repository, Jane, "Do not wait");
                var second = client.GetLastCommit(repository).Value;

                main = client.Checkout(repository, client.ListBranches(repository).Single(x => x.FriendlyName == main.FriendlyName));
                // Feature holds one commit that main lacks and main has not moved, so the merge
                // below can fast-forward.
                Assert.Equal(1, client.CalculateDivergence(repository, feature, main).AheadBy);
                Assert.Equal(GitMergeStatus.FastForward, client.Merge(repository, Jane, feature));
                // ListCommits yields the newest commit first; after the fast-forward, main carries
                // both commits.
                Assert.Equal(new[] { second.Id, first.Id }, client.ListCommits(repository).Select(x => x.Id));
                // Reading at the first commit's id returns that commit's text, not the later
                // working-tree content.
                Assert.Equal("Start-AzVM", client.ReadFileContent(repository, first.Id, "Start-Vm.ps1"));
                Assert.Equal(GitChangeKind.Modified, client.GetChangesForCommit(repository, second).Single().Status);

                client.CreateTag(repository, first.Id, "v1.0");
                client.CreateAnnotatedTag(repository, Jane, "v1.1", "Does not wait");
                Assert.Equal(new[] { "v1.0", "v1.1" }, client.ListTags(repository).Select(x => x.FriendlyName).OrderBy(x => x));

                File.WriteAllText(Path.Combine(repository.Path, "Stop-Vm.ps1"), "Stop-AzVM");
                client.AddStash(repository, Jane, "stop runbook");
                // The untracked file is swept into the stash and removed from the working tree.
                Assert.False(File.Exists(Path.Combine(repository.Path, "Stop-Vm.ps1")));
                Assert.Equal("stash@{0}", client.ListStashes(repository).Single().CanonicalName);
                // Popping index 0 restores the file and drops the entry, which leaves no stashes.
                Assert.Equal(GitApplyStashStatus.Applied, client.PopStash(repository, 0));
                Assert.True(File.Exists(Path.Combine(repository.Path, "Stop-Vm.ps1")));
                Assert.Empty(client.ListStashes(repository));
            }
        }

        [Fact]
        public void PushAndPullGoThroughTheLocalBareRemote()
        {
            using (var git = new GitSandbox())
            using (var client = new GitClient(null))
            {
                git.Commit("Start-Vm.ps1", "Start-AzVM", "Add Start-Vm");
                var origin = client.ListRemotes(git.Model).Single();
                Assert.Equal("origin", origin.Name);
                var branch = client.ListBranches(git.Model).Single(x => x.IsHead);
                // Links the head branch to origin's branch of the same name so Push has a target
                // for the first commit.
                branch = client.SetUpstreamBranch(git.Model, origin, branch, branch.FriendlyName);
                client.Push(git.Model, branch);

                var otherPath = Path.Combine(git.Root, "other");
                // The second clone is made with LibGit2Sharp directly, then opened through the
                // client, which names it after its folder.
                Repository.Clone(git.BarePath, otherPath);
                var other = client.Open(otherPath);
                Assert.Equal("other", other.Name);

                // This commit is pushed from the sandbox clone only, so the other clone is one
                // commit behind until it pulls.
                git.Commit("Start-Vm.ps1", "Start-AzVM -NoWait", "Do not wait");
                client.Push(git.Model, client.ListBranches(git.Model).Single(x => x.IsHead));

                // The other clone has no commits of its own, so the merge inside Pull
                // fast-forwards to the pushed commit.
                var pulled = client.Pull(other, Jane, MergeStrategy.Default);
                Assert.Equal(GitMergeStatus.FastForward, pulled.Status);
                Assert.Equal("Do not wait", client.GetLastCommit(other).Value.ShortMessage);

                // A further fetch brings nothing new, so the head branch is neither ahead of nor
                // behind its tracking branch.
                client.Fetch(other, client.ListRemotes(other).Single());
                var local = client.ListBranches(other).Single(x => x.IsHead);
                Assert.Equal(0, local.AheadBy);
                Assert.Equal(0, local.BehindBy);
            }
        }

        [Fact]
        public void MissingThingsAreReportedThroughTheFactoryExceptions()
        {
            using (var git = new GitSandbox())
            using (var client = new GitClient(null))
            {
                var commit = git.Commit("a.ps1", "a", "Add a").FromLibGit();

                // The sandbox root holds origin.git and work but is not itself a repository, so
                // Open fails.
                Assert.Contains("Failed to open the repository", Assert.Throws<VersionControlException>(() => client.Open(git.Root)).Message);
                Assert.Contains("'b.ps1'", Assert.Throws<VersionControlException>(() => client.ReadFileContent(git.Model, commit.Id, "b.ps1")).Message);
                // A well-formed object id that is absent from the sandbox repository; the message
                // must quote it.
                const string missingBlob = "0123456789abcdef0123456789abcdef01234567";
                Assert.Contains("'" + missingBlob + "'", Assert.Throws<VersionControlException>(() => client.GetBlobContentText(git.Model, missingBlob)).Message);
                // Models built by hand for a branch and a remote that do not exist; each message
                // quotes the missing name.
                Assert.Contains("'gone'", Assert.Throws<VersionControlException>(() => client.Merge(git.Model, Jane, new GitBranch(git.Model, "refs/heads/gone", "gone", commit.Id))).Message);
                Assert.Contains("'upstream'", Assert.Throws<VersionControlException>(() => client.Fetch(git.Model, new GitRemote(git.Model, "upstream"))).Message);
            }
        }

        [Fact]
        public void RevertingABranchTipThatConflictsGivesNoCommit()
        {
            using (var git = new GitSandbox())
            using (var client = new GitClient(null))
            {
                // Feature and main each change the same line of a.ps1 after they split.
                git.Commit("a.ps1", "Start-AzVM", "Add a");
                var main = git.Repo.Head;
                Commands.Checkout(git.Repo, git.Repo.CreateBranch("feature"));
                git.Commit("a.ps1", "Start-AzVM -NoWait", "Do not wait");
                Commands.Checkout(git.Repo, main);
                git.Commit("a.ps1", "Stop-AzVM", "Stop instead");

                var feature = client.ListBranches(git.Model).Single(x => x.FriendlyName == "feature");

                // Undoing feature's tip on main would touch a line that main has already
                // rewritten, so the revert conflicts and Revert returns null instead of a commit.
                Assert.Null(client.Revert(git.Model, Jane, feature));
            }
        }
    }
}
