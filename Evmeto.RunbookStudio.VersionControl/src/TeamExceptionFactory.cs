/*
 * Builds each exception without throwing it, and declares the return type as plain Exception. Each
 * message is built from the arguments, mostly read through the null-conditional operator, so a
 * null argument leaves a blank in the text instead of throwing. The two remote overloads share one
 * wording because the object overload hands its name to the string overload. In the same way, the
 * provider overload reuses the credentials message.
 */
using System;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using LibGit2Sharp;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Builds the version-control exceptions with their user-facing messages. Each method returns
    /// a <see cref="VersionControlException"/>, and the caller throws it.
    /// </summary>
    public static class TeamExceptionFactory
    {
        /// <summary>
        /// The message is passed through as given, for callers that wrap a caught failure in their
        /// own words.
        /// </summary>
        public static Exception NewVersionControlException(string message, Exception innerException)
        {
            return new VersionControlException(message, innerException);
        }

        public static Exception OpenRepositoryException(Exception innerException)
        {
            // The inner exception's own text follows the fixed sentence, so the user sees the
            // cause. With a null inner exception the interpolation adds nothing after "repository.
            // ".
            return new VersionControlException($"Failed to open the repository. {innerException?.Message}", innerException);
        }

        public static Exception NullProfileException()
        {
            return new VersionControlException("No Git profile is active. Select or create a profile first.");
        }

        public static Exception BranchNotFoundException(GitBranch branch)
        {
            // A null branch leaves the quotes empty rather than throwing.
            return new VersionControlException($"The branch '{branch?.FriendlyName}' could not be found.");
        }

        /// <summary>
        /// A local branch already carries the name a tracking branch would get, and it tracks
        /// another remote.
        /// </summary>
        public static Exception TrackingBranchAlreadyExistsException(Branch localBranch)
        {
            // Both names come from the existing LibGit2Sharp branch, so the message says which
            // remote that branch follows.
            return new VersionControlException(
                $"A local branch named '{localBranch?.FriendlyName}' already exists and tracks the remote '{localBranch?.RemoteName}'.");
        }

        public static Exception CommitNotFoundException(string commitId)
        {
            return new VersionControlException($"The commit '{commitId}' could not be found.");
        }

        public static Exception BlobNotFoundException(string blobId)
        {
            return new VersionControlException($"The blob '{blobId}' could not be found.");
        }

        public static Exception FileNotFoundInCommit(string commitId, string filePath)
        {
            return new VersionControlException($"The file '{filePath}' does not exist in commit '{commitId}'.");
        }

        public static Exception ConflictNotFoundException(string path)
        {
            return new VersionControlException($"There is no conflict for '{path}'.");
        }

        public static Exception RemoteNotFoundException(GitRemote remote)
        {
            // A null remote passes a null name on, which prints as empty quotes.
            return RemoteNotFoundException(remote?.Name);
        }

        public static Exception RemoteNotFoundException(string remoteName)
        {
            return new VersionControlException($"The remote '{remoteName}' could not be found.");
        }

        public static Exception AuthenticationNotFoundException(string hostName)
        {
            // The host name appears twice: once as the place that has no credentials, and once as
            // the place to sign in.
            return new VersionControlException($"No credentials are stored for {hostName}. Sign in to {hostName} first.");
        }

        public static Exception ProviderNotAuthenticatedException(GitProvider provider)
        {
            // The text GetDescription gives for the provider is used as the host name in that
            // message. Unlike the other methods, provider is read without a null check.
            return AuthenticationNotFoundException(provider.GetDescription());
        }

        public static Exception ProviderNotSupportedException(string providerName)
        {
            return new VersionControlException($"The Git host '{providerName}' is not supported.");
        }
    }
}
