/*
 * Checks that the team exception factory produces VersionControlException, which is also a
 * RunbookStudioException, for each of its methods. Methods that take only a name or object must
 * put that name in the message and give no inner exception. Methods that take a cause must keep
 * that exact object as the inner exception. The tracking-branch clash is checked against the head
 * of a GitSandbox repository after a commit and a push.
 */
using System;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using LibGit2Sharp;
using Xunit;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    public class TeamExceptionFactoryTests
    {
        [Fact]
        public void EveryFactoryMethodMakesAVersionControlExceptionNamingWhatWasMissing()
        {
            var repository = new GitRepository("flows", "/tmp/flows");
            // Each case pairs an exception with text its message must contain. Branch, commit,
            // blob, path, remote and provider-name arguments are expected inside single quotes.
            // The authentication case, the enum's display text ("Bitbucket Server" for
            // GitProvider.BitbucketServer) and "profile" are matched without quotes.
            var cases = new (Exception Exception, string Named)[]
            {
                (TeamExceptionFactory.BranchNotFoundException(new GitBranch(repository, "refs/heads/feature", "feature", "abc")), "'feature'"),
                (TeamExceptionFactory.CommitNotFoundException("0123abcd"), "'0123abcd'"),
                (TeamExceptionFactory.BlobNotFoundException("feedbeef"), "'feedbeef'"),
                (TeamExceptionFactory.FileNotFoundInCommit("0123abcd", "runbooks/a.ps1"), "'runbooks/a.ps1'"),
                (TeamExceptionFactory.ConflictNotFoundException("flow.ps1"), "'flow.ps1'"),
                (TeamExceptionFactory.RemoteNotFoundException(new GitRemote(repository, "upstream")), "'upstream'"),
                (TeamExceptionFactory.RemoteNotFoundException("origin"), "'origin'"),
                (TeamExceptionFactory.AuthenticationNotFoundException("GitHub Enterprise"), "GitHub Enterprise"),
                (TeamExceptionFactory.ProviderNotAuthenticatedException(GitProvider.BitbucketServer), "Bitbucket Server"),
                (TeamExceptionFactory.ProviderNotSupportedException("Gitea"), "'Gitea'"),
                (TeamExceptionFactory.NullProfileException(), "profile"),
            };

            foreach (var (exception, named) in cases)
            {
                // IsType demands the exact class, so a subclass of VersionControlException would
                // fail here; IsAssignableFrom then confirms the RunbookStudioException base.
                var versionControlException = Assert.IsType<VersionControlException>(exception);
                Assert.IsAssignableFrom<RunbookStudioException>(versionControlException);
                Assert.Contains(named, exception.Message);
                Assert.Null(exception.InnerException);
            }
        }

        [Fact]
        public void WrappingFactoryMethodsKeepTheCauseAsInnerException()
        {
            var cause = new LibGit2SharpException("path does not exist");

            // The message passed in must come back unchanged, hence Equal rather than Contains.
            var wrapped = TeamExceptionFactory.NewVersionControlException("Failed to clone repository", cause);
            Assert.IsType<VersionControlException>(wrapped);
            Assert.Equal("Failed to clone repository", wrapped.Message);
            Assert.Same(cause, wrapped.InnerException);

            // Here the factory builds its own message, so only the cause's text is required to
            // appear in it.
            var open = TeamExceptionFactory.OpenRepositoryException(cause);
            Assert.IsType<VersionControlException>(open);
            Assert.Contains("path does not exist", open.Message);
            Assert.Same(cause, open.InnerException);
        }

        [Fact]
        public void ATrackingBranchClashNamesTheExistingBranchAndItsRemote()
        {
            // The sandbox is disposed even when an assertion fails.
            using (var git = new GitSandbox())
            {
                git.Commit("a.ps1", "a", "Add a");
                // The head is pushed before the factory call; the assertions below then expect the
                // message to name both the head's friendly name and 'origin'.
                git.PushHead();

                var exception = TeamExceptionFactory.TrackingBranchAlreadyExistsException(git.Repo.Head);

                Assert.IsType<VersionControlException>(exception);
                Assert.Contains("'" + git.Repo.Head.FriendlyName + "'", exception.Message);
                Assert.Contains("'origin'", exception.Message);
            }
        }
    }
}
