/*
 * Checks the git model types: how a file status maps to staged, unstaged, tracked and existing;
 * how branches and tags compare; what identifies a repository; which profile is the default; the
 * default profile a provider creates; and the helpers that shorten branch names and commit ids.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Models
{
    public class GitModelTests
    {
        /// <summary>
        /// The columns after the status are staged, unstaged, tracked and exists. A conflicted file
        /// is tracked and exists but is neither staged nor unstaged.
        /// </summary>
        [Theory]
        [InlineData(GitFileStatus.NewInIndex, true, false, true, true)]
        [InlineData(GitFileStatus.DeletedFromIndex, true, false, true, false)]
        [InlineData(GitFileStatus.Untracked, false, true, false, true)]
        [InlineData(GitFileStatus.DeletedFromWorkdir, false, true, true, false)]
        [InlineData(GitFileStatus.Conflicted, false, false, true, true)]
        public void AChangeIsClassifiedByItsStatus(GitFileStatus status, bool staged, bool unstaged, bool tracked, bool exists)
        {
            var entry = new FileStatusEntry("runbooks/Start.ps1", status);

            Assert.Equal(new[] { staged, unstaged, tracked, exists },
                new[] { entry.IsStaged(), entry.IsUnstaged(), entry.IsTracked(), entry.FileExists() });
        }

        [Fact]
        public void ABranchThatMovedIsTheSameBranchButNotEquivalent()
        {
            var repository = new GitRepository("flows", @"C:\work\flows");
            var before = new GitBranch(repository, "refs/heads/main", "main", "a1") { IsTracking = true, AheadBy = 0 };
            var moved = new GitBranch(repository, "refs/heads/main", "main", "b2") { IsTracking = true, AheadBy = 1 };
            var same = new GitBranch(repository, "refs/heads/main", "main", "a1") { IsTracking = true, AheadBy = 0 };

            // The comparer treats branches that differ only in tip commit and ahead count as
            // equal, while IsEquivalentTo sees those differences.
            Assert.True(GitBranch.Comparer.Equals(before, moved));
            Assert.False(before.IsEquivalentTo(moved));
            Assert.True(before.IsEquivalentTo(same));
        }

        [Fact]
        public void TagsCompareTheirAnnotations()
        {
            var when = DateTimeOffset.Now;
            // Each call builds a new tag with the same signature and time, so only the message
            // differs between them.
            GitTag Tag(string message) => new GitTag(null, "refs/tags/v1", "v1", "a1",
                new GitTagAnnotation(new GitSignature("Ann", "ann@example.com", when), message));

            Assert.True(Tag("Release").IsEquivalentTo(Tag("Release")));
            // Messages compare case-sensitively, and a tag without an annotation is not equivalent
            // to an annotated one.
            Assert.False(Tag("Release").IsEquivalentTo(Tag("release")));
            Assert.False(Tag("Release").IsEquivalentTo(new GitTag(null, "refs/tags/v1", "v1", "a1")));
        }

        [Fact]
        public void ARepositoryIsIdentifiedByItsFolder()
        {
            // Folder paths compare regardless of case, and the display name plays no part. A
            // different folder makes a different repository.
            Assert.Equal(new GitRepository("flows", @"C:\Work\Flows"), new GitRepository("other", @"c:\work\flows"));
            Assert.NotEqual(new GitRepository("flows", @"C:\work\flows"), new GitRepository("flows", @"C:\work\flows2"));
        }

        [Fact]
        public void OnlyTheProfileNamedDefaultIsTheDefault()
        {
            Assert.True(new GitProfile("Default", "Ann", "ann@example.com").IsDefault);
            // Only the exact-case name Default marks a profile as the default.
            Assert.False(new GitProfile("default", "Ann", "ann@example.com").IsDefault);
        }

        [Fact]
        public void AHostProfileIsNamedAsItsCredentialsAreLookedUp()
        {
            var profile = GitProvider.AzureDevOps.CreateDefaultProfile();

            Assert.Equal("Azure DevOps", profile.ProfileName);
            // HostDomain is parsed with UriBuilder, so the check holds whether it is a bare host
            // or a URL. GitLabSelfManaged leaves it empty.
            Assert.Equal("dev.azure.com", new UriBuilder(profile.HostDomain).Uri.Host);
            Assert.Equal(string.Empty, GitProvider.GitLabSelfManaged.CreateDefaultProfile().HostDomain);
        }

        [Fact]
        public void NamesAreShortenedForDisplay()
        {
            // ParseBranchName drops the remote prefix origin/ and leaves a name without a slash
            // unchanged, and GetShortCommitId keeps seven characters.
            Assert.Equal("feature/login", "origin/feature/login".ParseBranchName());
            Assert.Equal("main", "main".ParseBranchName());
            Assert.Equal("3f9a2c1", "3f9a2c1e0b".GetShortCommitId());
        }
    }
}
