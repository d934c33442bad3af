/*
 * Checks the extension methods that turn LibGit2Sharp objects into the application's models and
 * back. Commits, branches, status entries, tree changes, tags, stashes, remotes, merge and
 * cherry-pick results and conflicts are built in a GitSandbox, converted with FromLibGit, and
 * compared with their LibGit2Sharp source. Further tests cover enum mapping in both directions,
 * which status wins when flags combine, the order in which credentials are chosen, and signatures
 * built from a profile.
 */
using System;
using System.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using LibGit2Sharp;
using Xunit;
using ResetMode = Evmeto.RunbookStudio.VersionControl.ResetMode;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    public class LibGit2SharpExtensionsTests
    {
        [Fact]
        public void CommitsAndTrackingBranchesConvertWithTheirRelationToTheBareRemote()
        {
            using (var git = new GitSandbox())
            {
                // The body after the blank line is left out of ShortMessage, which keeps only the
                // first line.
                var first = git.Commit("runbooks/Start-Vm.ps1", "Start-AzVM", "Add Start-Vm\n\nFirst runbook.");
                // Only the first commit is pushed, so the local head ends up one commit ahead of
                // origin's branch.
                git.PushHead();
                var second = git.Commit("runbooks/Start-Vm.ps1", "Start-AzVM -NoWait", "Do not wait");

                var commit = second.FromLibGit();
                Assert.Equal(second.Sha, commit.Id);
                Assert.Equal(first.Sha, commit.ParentId);
                Assert.Equal("Jane Doe", commit.CommittedBy);
                Assert.Equal("jane@contoso.com", commit.CommitterEmail);
                Assert.Equal("Do not wait", commit.ShortMessage);
                // A root commit has no parent, so ParentId is null.
                Assert.Null(first.FromLibGit().ParentId);
                Assert.Equal("Add Start-Vm", first.FromLibGit().ShortMessage);

                var local = git.Repo.Head.FromLibGit(git.Model);
                Assert.True(local.IsHead);
                Assert.True(local.IsTracking);
                Assert.False(local.IsRemote);
                Assert.Equal("origin", local.RemoteName);
                // The tracked branch's friendly name is the remote name and the branch name joined
                // by a slash.
                Assert.Equal("origin/" + git.Repo.Head.FriendlyName, local.TrackedBranchFriendlyName);
                Assert.Equal(1, local.AheadBy);
                Assert.Equal(0, local.BehindBy);
                Assert.Equal(second.Sha, local.Tip);

                var remote = git.Repo.Branches["origin/" + git.Repo.Head.FriendlyName].FromLibGit(git.Model);
                Assert.True(remote.IsRemote);
                Assert.Equal(first.Sha, remote.Tip);
                // A remote-tracking branch tracks nothing, so its tracked name and ahead count are
                // null; a local branch without an upstream instead gets an empty tracked name and
                // a null count.
                Assert.Null(remote.TrackedBranchCanonicalName);
                Assert.Null(remote.AheadBy);

                var untracked = git.Repo.CreateBranch("feature/untracked").FromLibGit(git.Model);
                Assert.False(untracked.IsTracking);
                Assert.Equal(string.Empty, untracked.TrackedBranchFriendlyName);
                Assert.Null(untracked.AheadBy);

                // Checking out a commit rather than a branch detaches HEAD; the model reports HEAD
                // as the name and that commit as the tip.
                Commands.Checkout(git.Repo, first);
                var detached = git.Repo.Head.FromLibGit(git.Model);
                Assert.True(detached.IsDetached);
                Assert.Equal("HEAD", detached.FriendlyName);
                Assert.Equal(first.Sha, detached.Tip);
            }
        }

        [Fact]
        public void WorkingTreeStatesMapWithStagedChangesWinningOverWorkdirChanges()
        {
            using (var git = new GitSandbox())
            {
                git.Commit("tracked.ps1", "one", "Add tracked");
                git.Commit("deleted.ps1", "gone soon", "Add deleted");
                git.Write("tracked.ps1", "two");
                git.Write("untracked.ps1", "new");
                git.Write("staged.ps1", "staged");
                Commands.Stage(git.Repo, "staged.ps1");
                // staged.ps1 is new in the index and then edited in the working tree, and the
                // model keeps only NewInIndex.
                git.Write("staged.ps1", "staged then edited");
                System.IO.File.Delete(System.IO.Path.Combine(git.WorkPath, "deleted.ps1"));

                var entries = git.Repo.RetrieveStatus().Select(x => x.FromLibGit()).ToDictionary(x => x.Path, x => x.Status);

                Assert.Equal(GitFileStatus.ModifiedInWorkdir, entries["tracked.ps1"]);
                Assert.Equal(GitFileStatus.Untracked, entries["untracked.ps1"]);
                Assert.Equal(GitFileStatus.NewInIndex, entries["staged.ps1"]);
                Assert.Equal(GitFileStatus.DeletedFromWorkdir, entries["deleted.ps1"]);
                Assert.Equal(GitFileStatus.Unaltered, FileStatus.Unaltered.FromGit());
                // When flags combine, Nonexistent outranks an index change, and an index change
                // outranks Conflicted.
                Assert.Equal(GitFileStatus.Nonexistent, (FileStatus.Nonexistent | FileStatus.ModifiedInIndex).FromGit());
                Assert.Equal(GitFileStatus.ModifiedInIndex, (FileStatus.ModifiedInIndex | FileStatus.Conflicted).FromGit());
            }
        }

        [Fact]
        public void TreeChangesTagsStashesAndRemotesConvert()
        {
            using (var git = new GitSandbox())
            {
                var first = git.Commit("a.ps1", "a", "Add a");
                git.Write("b.ps1", "b");
                Commands.Stage(git.Repo, "b.ps1");
                git.Write("a.ps1", "a2");
                Commands.Stage(git.Repo, "a.ps1");
                // Committed directly instead of through git.Commit so that both staged files land
                // in one commit.
                var second = git.Repo.Commit("Change a, add b", GitSandbox.Author, GitSandbox.Author);

                var changes = git.Repo.Diff.Compare<TreeChanges>(first.Tree, second.Tree).Select(x => x.FromLibGit()).ToDictionary(x => x.Path);
                Assert.Equal(GitChangeKind.Modified, changes["a.ps1"].Status);
                Assert.Equal(GitChangeKind.Added, changes["b.ps1"].Status);
                // OldId and Id are the blob ids of the file before and after the change, taken
                // from each commit's tree entry.
                Assert.Equal(first["a.ps1"].Target.Sha, changes["a.ps1"].OldId);
                Assert.Equal(second["a.ps1"].Target.Sha, changes["a.ps1"].Id);

                var light = git.Repo.ApplyTag("v1.0", first.Sha).FromLibGit(git.Model);
                Assert.False(light.IsAnnotated);
                Assert.Equal(first.Sha, light.CommitId);
                var annotated = git.Repo.ApplyTag("v2.0", second.Sha, GitSandbox.Author, "Second release").FromLibGit(git.Model);
                Assert.True(annotated.IsAnnotated);
                Assert.Equal("refs/tags/v2.0", annotated.CanonicalName);
                // The annotation message comes back with a trailing newline.
                Assert.Equal("Second release\n", annotated.Annotation.Message);
                Assert.Equal(second.Sha, annotated.CommitId);

                git.Write("a.ps1", "work in progress");
                var stash = git.Repo.Stashes.Add(GitSandbox.Author, "half done").FromLibGit(git.Model);
                Assert.Equal("stash@{0}", stash.CanonicalName);
                // Group 1 of the stash pattern holds the index, so stash@{0} yields 0; on a null
                // string Matches gives no matches instead of throwing.
                Assert.Equal("0", stash.CanonicalName.Matches(@"^stash@\{(\d+)\}$")[0].Groups[1].Value);
                Assert.Equal(0, ((string)null).Matches(@"^stash@\{(\d+)\}$").Count);
                Assert.EndsWith("half done", stash.Message);
                // Stashing reset the tracked file to its committed content.
                Assert.Equal("a2", System.IO.File.ReadAllText(System.IO.Path.Combine(git.WorkPath, "a.ps1")));
                Assert.Equal(GitApplyStashStatus.Applied, git.Repo.Stashes.Apply(0).FromLibGit());
                // Applying a stash index that does not exist maps to NotFound.
                Assert.Equal(GitApplyStashStatus.NotFound, git.Repo.Stashes.Apply(5).FromLibGit());

                var origin = git.Repo.Network.Remotes["origin"].FromLibGit(git.Model);
                Assert.Equal("origin", origin.Name);
                // The bare repository's local path is the remote URL, and with no push URL set,
                // PushUrl equals Url.
                Assert.Equal(new Uri(git.BarePath), origin.Url);
                Assert.Equal(origin.Url, origin.PushUrl);
            }
        }

        [Fact]
        public void MergesAndCherryPicksReportTheirOutcome()
        {
            using (var git = new GitSandbox())
            {
                var baseCommit = git.Commit("flow.ps1", "base", "Base");
                var main = git.Repo.Head;
                var feature = git.Repo.CreateBranch("feature");

                Commands.Checkout(git.Repo, feature);
                var featureCommit = git.Commit("flow.ps1", "feature", "Feature change");
                Commands.Checkout(git.Repo, main);

                // Main has not moved since feature branched, so a fast-forward-only merge lands on
                // the feature commit; merging again finds nothing new and reports UpToDate.
                var fastForward = git.Repo.Merge(feature, GitSandbox.Author, new MergeOptions { FastForwardStrategy = MergeStrategy.FastForwardOnly.ToLibGit() }).FromLibgit();
                Assert.Equal(GitMergeStatus.FastForward, fastForward.Status);
                Assert.Equal(featureCommit.Sha, fastForward.Commit.Id);
                Assert.Equal(GitMergeStatus.UpToDate, git.Repo.Merge(feature, GitSandbox.Author).FromLibgit().Status);

                // A hard reset to base and a different edit on main make both sides change the
                // same file.
                git.Repo.Reset(ResetMode.Hard.ToGit(), baseCommit);
                git.Commit("flow.ps1", "main", "Main change");
                var conflicted = git.Repo.Merge(feature, GitSandbox.Author).FromLibgit();
                Assert.Equal(GitMergeStatus.Conflicts, conflicted.Status);
                // A conflicted merge produces no commit.
                Assert.Null(conflicted.Commit);

                var conflict = git.Repo.Index.Conflicts["flow.ps1"].FromLibGit();
                Assert.Equal("flow.ps1", conflict.Ours.Path);
                // The conflict model keeps the blob ids of each side: the ancestor from base and
                // theirs from feature.
                Assert.Equal(baseCommit["flow.ps1"].Target.Sha, conflict.Ancestor.Id);
                Assert.Equal(featureCommit["flow.ps1"].Target.Sha, conflict.Theirs.Id);

                // Clears the conflicted merge state before branching off base for the cherry-pick.
                git.Repo.Reset(LibGit2Sharp.ResetMode.Hard, git.Repo.Head.Tip);
                var other = git.Repo.CreateBranch("other", baseCommit);
                Commands.Checkout(git.Repo, other);
                var picked = git.Repo.CherryPick(featureCommit, GitSandbox.Author).FromLibGit();
                Assert.Equal(GitCherryPickStatus.CherryPicked, picked.Status);
                Assert.Equal("Feature change", picked.Commit.ShortMessage);
                // The picked commit sits on base, not on the feature commit, and keeps the
                // original message.
                Assert.Equal(baseCommit.Sha, picked.Commit.ParentId);
            }
        }

        [Fact]
        public void CredentialsPreferTheTokenThenThePasswordThenTheSystem()
        {
            var profile = new GitHostProfile { UserName = "jane", Password = "secret", PersonalAccessToken = "pat-123" };
            var handler = profile.CreateCredentialsHandler();

            // With a token set, both the user name and the password are the token, whatever user
            // name the profile holds.
            var byToken = Assert.IsType<UsernamePasswordCredentials>(handler("https://dev.azure.com/contoso", null, SupportedCredentialTypes.UsernamePassword));
            Assert.Equal("pat-123", byToken.Username);
            Assert.Equal("pat-123", byToken.Password);

            profile.PersonalAccessToken = null;
            // Without a token, the handler falls back to the profile's user name and password.
            var byPassword = Assert.IsType<UsernamePasswordCredentials>(profile.CreateCredentialsHandler()("https://bitbucket.org/jane/flows.git", null, SupportedCredentialTypes.UsernamePassword));
            Assert.Equal("jane", byPassword.Username);
            Assert.Equal("secret", byPassword.Password);

            profile.Password = string.Empty;
            // With an empty password and no token, the handler falls back to DefaultCredentials.
            Assert.IsType<DefaultCredentials>(profile.CreateCredentialsHandler()("https://gitlab.com/a/b.git", null, SupportedCredentialTypes.Default));
        }

        [Fact]
        public void EnumsAndSignaturesConvertBothWays()
        {
            foreach (ResetMode mode in Enum.GetValues(typeof(ResetMode)))
            {
                // Every value of the application's ResetMode must survive ToGit followed by
                // FromGit.
                Assert.Equal(mode, mode.ToGit().FromGit());
            }

            Assert.Equal(FastForwardStrategy.NoFastForward, MergeStrategy.NoFastForward.ToLibGit());
            Assert.Equal(FastForwardStrategy.Default, MergeStrategy.Default.ToLibGit());
            Assert.Equal(GitChangeKind.Renamed, ChangeKind.Renamed.FromLibGit());
            // An unknown ChangeKind throws VersionControlException, while an unknown MergeStatus
            // throws ArgumentOutOfRangeException.
            Assert.Throws<VersionControlException>(() => ((ChangeKind)99).FromLibGit());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((MergeStatus)99).FromLibGit());

            var profile = new GitProfile("Work", "Jane Doe", "jane@contoso.com");
            foreach (var signature in new[] { profile.ToGitSignature(), GitClient.CreateSignatureFromProfile(profile) })
            {
                Assert.Equal("Jane Doe", signature.Name);
                Assert.Equal("jane@contoso.com", signature.Email);
                // Signatures built from a profile are stamped with the current time, so only
                // closeness to now is checked.
                Assert.True(DateTimeOffset.Now - signature.When < TimeSpan.FromMinutes(1));
            }

            // Converting the fixed author signature to the model and back must keep its time.
            var roundTrip = GitSandbox.Author.FromLibGit().ToLibGit();
            Assert.Equal(GitSandbox.Author.When, roundTrip.When);
        }
    }
}
