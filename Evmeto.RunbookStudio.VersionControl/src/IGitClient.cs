/*
 * Declares git operations in which every member except Clone, Init and Open takes the
 * GitRepository it acts on as its first argument; those three instead return a GitRepository built
 * from a URI or a path. Commit, CommitMerge, Merge, Pull, CherryPick, Revert, AddStash and the
 * annotated tag calls also take a GitProfile. Clone, Fetch, Pull, the pushes and the remote
 * deletes take a GitHostProfile that defaults to null when omitted. Lookups that may find nothing
 * return DynamicData Optional values. The client is IDisposable, so its owner disposes it when
 * done with it.
 */
using System;
using System.Collections.Generic;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitClient : IDisposable
    {
        /// <summary>
        /// Returns the repository rather than taking one, and credentials arrives as null when the
        /// caller omits it.
        /// </summary>
        GitRepository Clone(Uri sourceUri, string destination, GitHostProfile credentials = null);

        /// <summary>
        /// The result is an Optional, so callers check HasValue before reading Value when the id
        /// matches nothing.
        /// </summary>
        Optional<GitCommit> GetCommit(GitRepository repository, string commitId);

        IList<GitCommit> ListCommits(GitRepository repository);

        /// <summary>
        /// This overload is scoped to one branch; the overload above takes only the repository.
        /// </summary>
        IList<GitCommit> ListCommits(GitRepository repository, GitBranch branch);

        IList<GitRemote> ListRemotes(GitRepository repository);

        IList<GitTag> ListTags(GitRepository repository);

        void Stage(GitRepository repository, string filePath);
        
        /// <summary>
        /// Batch form of the single-path Stage. It accepts any IEnumerable, while the batch Unstage
        /// overload requires an ICollection.
        /// </summary>
        void Stage( GitRepository repository, IEnumerable<string> files);

        void StageAll(GitRepository repository);

        /// <summary>
        /// isAmending defaults to false, so a call without it never asks for an amend.
        /// </summary>
        void Commit(GitRepository repository, GitProfile profile, string commitMessage, bool isAmending = false);

        /// <summary>
        /// Commits a merge that is successfully completed but not previously committed
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The profile.</param>
        void CommitMerge(GitRepository repository, GitProfile profile);

        /// <summary>
        /// Returns a GitBranch, as CreateBranch, Checkout and RenameBranch also do, so each
        /// branch-changing call hands back a branch object for its result.
        /// </summary>
        GitBranch SetUpstreamBranch(GitRepository repository, GitRemote remote, GitBranch branch, string remoteBranchName);

        IList<GitBranch> ListBranches(GitRepository repository);

        IList<GitBranch> ListBranchesContainingCommit(GitRepository repository, GitCommit commit);

        GitBranch CreateBranch(GitRepository repository, string branchName);

        /// <summary>
        /// This overload starts the branch at commitId; the two-argument form takes no commit id.
        /// </summary>
        GitBranch CreateBranch(GitRepository repository, string branchName, string commitId);

        GitBranch Checkout(GitRepository repository, GitBranch branch);

        void RemoveBranch(GitRepository repository, GitBranch branch);

        GitBranch RenameBranch(GitRepository repository, GitBranch branch, string newName);

        void RemoveRemoteBranch(GitRepository repository, GitBranch branch, GitHostProfile authorization = null);

        /// <summary>
        /// Targets a commit instead of a branch, yet still returns a GitBranch.
        /// </summary>
        GitBranch Checkout(GitRepository repository, GitCommit commit);

        GitBranch GetMergeHead(GitRepository repository);

        GitRepository Init(string path);

        bool IsMerging(GitRepository repository);

        /// <summary>
        /// Merge reports a GitMergeStatus while Pull reports a MergeResult, so the two merge paths
        /// return different types.
        /// </summary>
        GitMergeStatus Merge(GitRepository repository, GitProfile profile, GitBranch branch);

        GitRepository Open(string path);

        void Fetch(GitRepository repository, GitRemote remote, GitHostProfile credentials = null);

        /// <summary>
        /// Takes no branch or remote, unlike Fetch and Push, so its target comes from the
        /// repository and these arguments alone.
        /// </summary>
        MergeResult Pull(GitRepository repository, GitProfile profile, MergeStrategy mergeStrategy, GitHostProfile credentials = null);

        GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string tagName, string message);

        /// <summary>
        /// This overload names the target commit by sha1. Lightweight CreateTag takes neither a
        /// GitProfile nor a message.
        /// </summary>
        GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string sha1, string tagName, string message);

        void CreateRemote(GitRepository repository, string remoteName, Uri uri);

        GitTag CreateTag(GitRepository repository, string sha1, string tagName);

        void DiscardAllChanges(GitRepository repository);

        GitStash AddStash(GitRepository repository, GitProfile profile, string message = null);

        /// <summary>
        /// Stashes are addressed by int index here, while AddStash returns a GitStash. ApplyStash
        /// and PopStash report a GitApplyStashStatus, and DropStash reports nothing.
        /// </summary>
        GitApplyStashStatus ApplyStash(GitRepository repository, int index);

        GitApplyStashStatus PopStash(GitRepository repository, int index);

        void DropStash(GitRepository repository, int index);

        GitCherryPickResult CherryPick(GitRepository repository, GitProfile profile, GitCommit commit);

        string GetBlobContentText(GitRepository repository, string blobId);

        IList<GitChangeEntry> GetChangesForCommit(GitRepository repository, GitCommit commit);

        Optional<GitCommit> GetLastCommit(GitRepository repository);

        bool IsTracked(GitRepository repository, string filePath);

        IList<GitStash> ListStashes(GitRepository repository);

        void Push(GitRepository repository, GitBranch branch, GitHostProfile credentials = null);

        /// <summary>
        /// A tag push names the remote explicitly, while the branch Push above takes only the
        /// branch.
        /// </summary>
        void Push(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile credentials = null);

        string ReadFileContent(GitRepository repository, string commitId, string filePath);

        void RemoveRemote(GitRepository repository, GitRemote remote);

        void RemoveTag(GitRepository repository, GitTag tag);

        /// <summary>
        /// This overload deletes the tag on a remote and so accepts credentials; the overload above
        /// takes no remote.
        /// </summary>
        void RemoveTag(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile credentials = null);

        GitRemote RenameRemote(GitRepository repository, string oldName, string newName);

        void Reset(GitRepository repository, ResetMode resetMode);

        IList<FileStatusEntry> RetrieveStatus(GitRepository repository);

        void ForcePush(GitRepository repository, GitBranch branch, GitHostProfile profile = null);

        /// <summary>
        /// Takes no mode, unlike Reset above, whose ResetMode also offers Hard.
        /// </summary>
        void HardReset(GitRepository repository);
        
        GitCommit Revert(GitRepository repository, GitProfile profile, GitCommit commit);

        /// <summary>
        /// Takes a branch instead of a commit; both overloads return a GitCommit.
        /// </summary>
        GitCommit Revert(GitRepository repository, GitProfile profile, GitBranch branch);

        void UnstageAll(GitRepository repository);

        /// <summary>
        /// Compares two branches, and the order of firstBranch and secondBranch is part of the
        /// call.
        /// </summary>
        GitHistoryDivergence CalculateDivergence(GitRepository repository, GitBranch firstBranch,
            GitBranch secondBranch);

        void Unstage(GitRepository repository, string path);

        void Unstage(GitRepository repository, ICollection<string> files);

        void UpdateRemote(GitRepository repository, GitRemote remote, Uri newUri);

        void DiscardChanges(GitRepository repository, string file);

        /// <summary>
        /// Returns the conflicts for a specific file 
        /// </summary>
        /// <param name="path">file path relative to the repository</param>
        GitConflict GetConflict(GitRepository repository, string path);

        void RemoveFile(GitRepository repository, string filePath);
    }
}
