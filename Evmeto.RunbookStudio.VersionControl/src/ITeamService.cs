using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Facade over the active repository: operations here run against ActiveRepository and
    /// ActiveProfile rather than taking them as arguments.
    /// </summary>
    public interface ITeamService : IDisposable
    {
        GitProfile ActiveProfile { get; set; }

        GitRepository ActiveRepository { get; }

        IGitBranchService Branches { get; }

        IGitChangeService Changes { get; }

        IGitFileService Files { get; }

        IGitProfileService Profiles { get; }

        IGitRemoteService Remotes { get; }

        IGitRepositoryService Repository { get; }

        IGitStashService Stashes { get; }

        IGitTagsService Tags { get; }

        GitBranch Checkout(GitCommit commit);

        GitCherryPickResult CherryPick(GitCommit commit);

        /// <summary>
        /// Cloning returns a task because it talks to the remote host.
        /// </summary>
        Task CloneRepository(Uri sourceUri, string destination);

        void CloseRepository();

        /// <summary>
        /// Signs in to the given provider using the supplied profile and returns the authenticated
        /// host profile.
        /// </summary>
        Task<GitHostProfile> AuthenticateProvider(GitProvider provider, GitHostProfile profile);

        Task FetchAsync(GitRemote remote);

        Task ForcePushAsync(GitBranch branch);

        string GetBlobContentText(string blobId);

        IList<GitChangeEntry> GetChangesForCommit(GitCommit commit);

        Optional<GitCommit> GetCommit(string commitId);

        GitConflict GetConflict(string path);

        /// <summary>
        /// Resolves a path relative to the active repository into a full path.
        /// </summary>
        string GetFullPath(string relativePath);

        Task<IList<GitHubOrganization>> GetGitHubOrganizations();

        GitBranch GetMergeHead();

        GitRepository InitRepository(string path);

        IList<GitBranch> ListBranchesContainingCommit(GitCommit commit);

        IList<GitCommit> ListCommits();

        IList<GitCommit> ListCommits(GitBranch branch);

        /// <summary>
        /// Lists repositories the provider account can see, using the stored credentials for that
        /// provider.
        /// </summary>
        Task<IList<GitRemoteRepository>> GetRemoteRepositories(GitProvider provider);

        GitMergeStatus Merge(GitBranch branch);

        void OpenRepository(string path);

        /// <summary>
        /// Accepts an already-known repository entry instead of a path.
        /// </summary>
        void OpenRepository(GitRepository repository );

        /// <summary>
        /// Default strategy allows a fast-forward when possible.
        /// </summary>
        Task<MergeResult> PullAsync(MergeStrategy mergeStrategy = MergeStrategy.Default);

        Task PushAsync(GitBranch branch);

        string ReadFileContent(GitCommit commit, string filePath);

        /// <summary>
        /// Drops stored host credentials for the provider, so later remote calls go
        /// unauthenticated.
        /// </summary>
        void RemoveGitAuthentication(GitProvider provider);

        void SetGitAuthentication(GitHostProfile profile);

        void Reset(ResetMode resetMode);

        /// <summary>
        /// Creates a new commit that undoes the given one and returns it.
        /// </summary>
        GitCommit Revert(GitCommit commit);

        /// <summary>
        /// Gets the credentials set in Git Authentication for a specific hsot type, e.g. GitHub, or Azure DevOps
        /// </summary>
        /// <param name="hostingProvider">The hosting provider.</param>
        /// <returns>The profile containing the default authentication for a type of host</returns>
        Optional<GitHostProfile> GetCredentials(GitProvider hostingProvider);

        /// <summary>
        /// Gets the credentials to apply for access to a remote hosted at the specified URI
        /// </summary>
        /// <param name="uri">The URI of the remote.</param>
        /// <returns>The profile containing the default authentication for a type of host</returns>
        Optional<GitHostProfile> GetCredentials(Uri uri);

        void RemoveFile(string filePath);
    }

    /// <summary>
    /// How far a reset rolls back: Hard discards working changes, Mixed unstages them, Soft keeps
    /// both.
    /// </summary>
    public enum ResetMode
    {
        /// <summary>
        /// Hard reset - all changes files are discarded
        /// </summary>
        Hard,

        /// <summary>
        /// Mixed reset - all staged changes are unstaged, unstaged changes remain
        /// </summary>
        Mixed,

        /// <summary>
        /// Soft reset
        /// </summary>
        Soft
    }
    /// <summary>
    /// Controls whether a pull or merge may fast-forward.
    /// </summary>
    public enum MergeStrategy
    {
        /// <summary>
        /// Allow fast-forward
        /// </summary>
        Default,

        /// <summary>
        /// Raise an exception if the merge cannot be fast-forwarded
        /// </summary>
        FastForwardOnly,

        /// <summary>
        /// Always create a merge commit, even if it could be fast-forwarded
        /// </summary>
        NoFastForward,
    }
}
