/*
 * Wraps LibGit2Sharp behind the application's own Git model types. Callers pass GitRepository,
 * GitBranch, GitCommit and similar objects, and get converted results back through the FromLibGit
 * and ToLibGit extension methods. Most public operations take one instance-wide semaphore, open a
 * fresh Repository on the stored path, do their work, dispose the repository, and release the
 * semaphore in a finally block. Calls on one GitClient therefore run one at a time, and no
 * repository handle stays open after a call. Library failures are turned into
 * VersionControlException, either directly or through TeamExceptionFactory. An IFileService reads
 * merge state files from the repository's Git directory and checks clone destinations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using LibGit2Sharp;
using LibGit2Sharp.Handlers;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    /// <summary>
    /// Every repository operation except Clone follows the same shape: validate arguments,
    /// WaitForLock, try the work, translate the exception, then ReleaseLock in finally. Keep that
    /// pairing when adding a method. The semaphore allows one holder, so a WaitForLock without a
    /// matching ReleaseLock blocks every later call on this instance.
    /// </summary>
    public sealed class GitClient : IGitClient, IDisposable
    {
        /// <summary>
        /// Used only for plain file access: reading MERGE_MSG and MERGE_HEAD during merges, and
        /// checking whether a clone destination folder exists and is empty.
        /// </summary>
        private readonly IFileService _fileService;
        /// <summary>
        /// Initial and maximum count of one, so it works as a mutual-exclusion lock. SemaphoreSlim
        /// is not reentrant, so a method holding it must not call another locking method of this
        /// class, or it waits on itself forever.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by Dispose. Once true, WaitForLock and ReleaseLock both skip the semaphore, so they
        /// never touch the disposed object.
        /// </summary>
        private bool _isDisposed;

        public GitClient(IFileService fileService)
        {
            _fileService = fileService;
        }

        /// <summary>
        /// Takes the lock first, so an operation that currently holds it finishes before the flag
        /// is set and the semaphore is disposed. The lock is not released here; the semaphore is
        /// disposed while still held.
        /// </summary>
        public void Dispose()
        {
            WaitForLock();
            _isDisposed = true;
            _semaphore.Dispose();
        }

        /// <summary>
        /// Stashes tracked changes and untracked files (IncludeUntracked), signed with the
        /// profile's name and email at the current local time. A null or empty message selects the
        /// overload without a message, which leaves the stash text to LibGit2Sharp.
        /// </summary>
        public GitStash AddStash(GitRepository repository, GitProfile profile, string message = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var signature = CreateSignatureFromProfile(profile);
                var stash = message.IsNullOrEmpty()
                    ? repo.Stashes.Add(signature, StashModifiers.IncludeUntracked)
                    : repo.Stashes.Add(signature, message, StashModifiers.IncludeUntracked);

                return stash.FromLibGit(repository);
            }
            catch (Exception ex)
            {
                // This handler catches every exception, including a VersionControlException from
                // CreateRepository, and passes it with the message to TeamExceptionFactory.
                throw TeamExceptionFactory.NewVersionControlException("Failed to create stash", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The index follows Git's stash numbering, where 0 is the most recent stash (stash@{0}).
        /// Apply leaves the stash in place; PopStash removes it after a successful apply.
        /// </summary>
        public GitApplyStashStatus ApplyStash(GitRepository repository, int index)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                return repo.Stashes.Apply(index).FromLibGit();
            }
            catch (LibGit2SharpException ex)
            {
                // Only library exceptions are wrapped here. A VersionControlException from
                // CreateRepository already carries its own message and passes through unchanged.
                throw TeamExceptionFactory.NewVersionControlException($"Failed to apply stash at index {index}", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Counts how many commits each branch tip has that the other lacks. Example: the first
        /// branch has three commits not in the second, and the second has one not in the first; the
        /// result is ahead 3, behind 1.
        /// </summary>
        public GitHistoryDivergence CalculateDivergence(GitRepository repository, GitBranch firstBranch, GitBranch secondBranch)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(firstBranch);
            EnsureThat.Ensure.Any.IsNotNull(secondBranch);

            // Detached branches are not looked up. An empty divergence is returned at once, before
            // the lock is taken.
            if (firstBranch.IsDetached || secondBranch.IsDetached)
            {
                return new GitHistoryDivergence();
            }

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // The model branches are used only for their FriendlyName. The live branch and its
                // tip are resolved again from the freshly opened repository, so the counts reflect
                // the repository as it is now.
                var actualFirstBranch = repo.Branches[firstBranch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(firstBranch);
                var actualSecondBranch = repo.Branches[secondBranch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(secondBranch);
                var divergence = repo.ObjectDatabase.CalculateHistoryDivergence(actualFirstBranch.Tip, actualSecondBranch.Tip);
                return new GitHistoryDivergence(divergence.AheadBy, divergence.BehindBy);
            }
            catch (Exception ex)
            {
                // This handler catches every exception, including the branch-not-found ones thrown
                // above and failures from CreateRepository. It throws a new
                // VersionControlException that carries only the original message text, not the
                // original exception.
                throw new VersionControlException($"Failed to calculate divergence between {firstBranch} and {secondBranch}. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns the branch that ends up checked out. A local branch is checked out directly. A
        /// remote branch is mapped to a local tracking branch that has the same name without the
        /// remote prefix, and that local branch is created when missing.
        /// </summary>
        public GitBranch Checkout(GitRepository repository, GitBranch branch)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            // Already the current head, so there is nothing to do and the lock is not taken.
            if (branch.IsHead)
            {
                return branch;
            }

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var actualBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);

                // Local branch: a plain checkout, with no tracking setup.
                if (!actualBranch.IsRemote)
                {
                    var localBranch = Commands.Checkout(repo, actualBranch);
                    return localBranch.FromLibGit(repository);
                }

                // Only the text up to the first slash is removed. For example, origin/release/1.2
                // maps to the local name release/1.2.
                var trackingBranchName = GetTrackingBranchName(branch.FriendlyName);
                var localTrackingBranch = repo.Branches[trackingBranchName];
                if (localTrackingBranch == null)
                {
                    // The new local branch starts at the remote tip and is then set to track it.
                    // Update returns a new Branch object that reflects the changed configuration,
                    // which is why the variable is reassigned before checkout.
                    localTrackingBranch = repo.CreateBranch(trackingBranchName, actualBranch.Tip);
                    localTrackingBranch = repo.Branches.Update(localTrackingBranch, updater => updater.TrackedBranch = actualBranch.CanonicalName);
                }
                else
                {
                    // The double negation reads as "the existing local branch's remote name equals
                    // this remote branch's remote name, ignoring case". In that case the existing
                    // local branch is simply checked out. Otherwise a branch with that name exists
                    // for a non-matching remote, and TrackingBranchAlreadyExists is thrown.
                    if (!localTrackingBranch.RemoteName.NotEqualsIgnoreCase(actualBranch.RemoteName))
                    {
                        var checkedOutBranch = Commands.Checkout(repo, localTrackingBranch);
                        return checkedOutBranch.FromLibGit(repository);
                    }
                    throw TeamExceptionFactory.TrackingBranchAlreadyExistsException(localTrackingBranch);                    
                }

                // Reached only when the tracking branch was just created above.
                var checkedOutTrackingBranch = Commands.Checkout(repo, localTrackingBranch);
                return checkedOutTrackingBranch.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                // Only library exceptions are wrapped. BranchNotFound and
                // TrackingBranchAlreadyExists from TeamExceptionFactory reach the caller
                // unchanged.
                throw new VersionControlException($"Failed to checkout branch '{branch.FriendlyName}'. {ex.Message}", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Checks out a specific commit, which leaves HEAD detached. The returned GitBranch
        /// describes that HEAD.
        /// </summary>
        public GitBranch Checkout(GitRepository repository, GitCommit commit)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(commit);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // The ids are compared ignoring case, so an upper-case id still matches the
                // library's lower-case SHA. When HEAD is already on the commit, the current head
                // is returned without a checkout.
                if (repo.Head.Tip.Sha.EqualsIgnoreCase(commit.Id))
                {
                    return repo.Head.FromLibGit(repository);
                }

                var actualCommit = repo.Lookup<Commit>(commit.Id) ?? throw TeamExceptionFactory.CommitNotFoundException(commit.Id);
                return Commands.Checkout(repo, actualCommit).FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to checkout commit '{commit}'. {ex.Message}", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Applies the given commit on top of the current HEAD. The profile signs the result at the
        /// current local time, and the signature is built before the repository is opened.
        /// </summary>
        public GitCherryPickResult CherryPick(GitRepository repository, GitProfile profile, GitCommit commit)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);
            EnsureThat.Ensure.Any.IsNotNull(commit);

            WaitForLock();
            try
            {
                var signature = new GitSignature(profile.Name, profile.Email, DateTimeOffset.Now).ToLibGit();
                using var repo = CreateRepository(repository.Path);
                var actualCommit = repo.Lookup<Commit>(commit.Id);
                // The converted result comes from the library's cherry-pick result, which records
                // whether the pick was committed or stopped on conflicts.
                return repo.CherryPick(actualCommit, signature).FromLibGit();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to cherry pick commit. " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Runs without the instance lock, so a long network clone does not block other calls on
        /// this client.
        /// </summary>
        public GitRepository Clone(Uri sourceUri, string destination, GitHostProfile credentials = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(sourceUri);
            EnsureThat.Ensure.String.IsNotNull(destination);

            // Sits outside the try, so its VersionControlException reaches the caller unwrapped. A
            // missing or empty destination folder is accepted; a non-empty one stops the clone
            // before any network work.
            ThrowIfCloneDestinationIsInvalid(destination);

            try
            {
                // Without credentials the handler is null, and LibGit2Sharp attempts the clone
                // without authentication.
                var cloneOptions = new CloneOptions { FetchOptions = { CredentialsProvider = credentials?.CreateCredentialsHandler() } };
                Repository.Clone(sourceUri.AbsoluteUri, destination, cloneOptions);
                // The repository is named after the last path segment; for example,
                // C:\Repos\runbooks gives runbooks. LastOpened uses local time here, while Open
                // uses UTC.
                return new GitRepository(Path.GetFileName(destination), destination) { LastOpened = DateTimeOffset.Now };
            }
            catch (LibGit2SharpException ex)
            {
                // Library errors keep their message in the new text. Any other failure, such as a
                // file-system error, falls to the generic handler below.
                throw TeamExceptionFactory.NewVersionControlException($"Failed to clone repository from {sourceUri.AbsoluteUri}. {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                throw TeamExceptionFactory.NewVersionControlException("Failed to clone repository", ex);
            }
        }

        /// <summary>
        /// Commits the current index, with the same signature as author and committer. When
        /// isAmending is true, the HEAD commit is replaced instead of a new commit being added on
        /// top. PrettifyMessage lets libgit2 tidy the message's whitespace.
        /// </summary>
        public void Commit(GitRepository repository, GitProfile profile, string commitMessage, bool isAmending = false)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);
            // EnsureArg rejects both null and empty messages, so the library never receives an
            // empty commit message.
            EnsureArg.IsNotNullOrEmpty(commitMessage);

            WaitForLock();
            try
            {
                var signature = new GitSignature(profile.Name, profile.Email, DateTimeOffset.Now).ToLibGit();
                var commitOptions = new CommitOptions { PrettifyMessage = true, AmendPreviousCommit = isAmending };
                using var repo = CreateRepository(repository.Path);
                repo.Commit(commitMessage, signature, signature, commitOptions);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to commit changes. " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Concludes a merge that stopped on conflicts, once they are resolved and staged. When the
        /// repository is not in the Merge state, the method returns without committing and without
        /// throwing.
        /// </summary>
        public void CommitMerge(GitRepository repository, GitProfile profile)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var mergeState = repo.Info.CurrentOperation;
                if (mergeState == CurrentOperation.Merge)
                {
                    var signature = new GitSignature(profile.Name, profile.Email, DateTimeOffset.Now).ToLibGit();
                    var commitOptions = new CommitOptions { PrettifyMessage = true };
                    // The message comes from the merge state files; GetMergeMessage describes the
                    // order in which they are tried.
                    var message = GetMergeMessage(repo);
                    repo.Commit(message, signature, signature, commitOptions);
                }
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to commit changes. " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates an annotated tag on the current HEAD commit, with the profile as tagger at the
        /// current local time.
        /// </summary>
        public GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string tagName, string message)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(tagName);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(message);

            WaitForLock();
            try
            {
                var signature = CreateSignatureFromProfile(profile);
                using var repo = CreateRepository(repository.Path);
                var tag = repo.ApplyTag(tagName, signature, message);
                return tag.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to create tag '" + tagName + "'. " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Same as the overload above, except that the tag target is resolved from sha1 instead of
        /// HEAD.
        /// </summary>
        public GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string sha1, string tagName, string message)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);
            EnsureThat.Ensure.Any.IsNotNull(sha1);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(tagName);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(message);

            WaitForLock();
            try
            {
                var signature = CreateSignatureFromProfile(profile);
                using var repo = CreateRepository(repository.Path);
                var tag = repo.ApplyTag(tagName, sha1, signature, message);
                return tag.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to create tag '" + tagName + "'. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates a branch at the current HEAD commit without switching to it. The commitId
        /// overload below also checks the new branch out.
        /// </summary>
        public GitBranch CreateBranch(GitRepository repository, string branchName)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(branchName);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var branch = repo.CreateBranch(branchName);
                return branch.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to create branch " + branchName + ". " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates the branch at commitId and checks it out at once, returning the checked-out
        /// branch. If the checkout throws, the branch has already been created and stays in the
        /// repository.
        /// </summary>
        public GitBranch CreateBranch(GitRepository repository, string branchName, string commitId)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(branchName);
            EnsureThat.Ensure.Any.IsNotNull(commitId);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var branch = repo.CreateBranch(branchName, commitId);
                var localBranch = Commands.Checkout(repo, branch);
                return localBranch.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to create branch " + branchName + ". " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Only the remote configuration is written, with the URI's absolute form as its URL.
        /// Nothing is fetched until Fetch is called.
        /// </summary>
        public void CreateRemote(GitRepository repository, string remoteName, Uri uri)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(remoteName);
            EnsureThat.Ensure.Any.IsNotNull(uri);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                repo.Network.Remotes.Add(remoteName, uri.AbsoluteUri);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to add the remote. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates a lightweight tag: a plain ref pointing at sha1, with no tagger or message,
        /// unlike CreateAnnotatedTag.
        /// </summary>
        public GitTag CreateTag(GitRepository repository, string sha1, string tagName)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(tagName);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(sha1);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var tag = repo.ApplyTag(tagName, sha1);
                return tag.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to create tag '" + tagName + "'. " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns one path to its HEAD state. A new file (only in the index, or untracked) has no
        /// HEAD version, so it is removed from the index and deleted from disk instead.
        /// </summary>
        public void DiscardChanges(GitRepository repository, string file)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(file);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var fileState = repo.RetrieveStatus(file);
                if (fileState == FileStatus.NewInIndex || fileState == FileStatus.NewInWorkdir)
                {
                    // The true argument also deletes the file from the working folder, not only
                    // from the index.
                    Commands.Remove(repo, file, true);
                }
                else
                {
                    // Force makes the checkout overwrite the modified working copy with the
                    // version from the HEAD commit.
                    var checkoutOptions = new CheckoutOptions { CheckoutModifiers = CheckoutModifiers.Force };
                    repo.CheckoutPaths(repo.Head.Tip.Sha, new[] { file }, checkoutOptions);
                }
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to discard changes. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }


        /// <summary>
        /// The hard reset first returns the index and every tracked file to HEAD.
        /// RemoveUntrackedFiles then deletes the files Git does not track. HardReset performs only
        /// the first of these two steps.
        /// </summary>
        public void DiscardAllChanges(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                repo.Reset(LibGit2Sharp.ResetMode.Hard);
                repo.RemoveUntrackedFiles();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to discard changes. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Deletes the stash at index without applying it. Stashes with higher indexes move down by
        /// one, so indexes read before the call can point at a different stash afterwards.
        /// </summary>
        public void DropStash(GitRepository repository, int index)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                repo.Stashes.Remove(index);
            }
            catch (Exception ex)
            {
                throw TeamExceptionFactory.NewVersionControlException($"Failed to drop stash at index {index}", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Fetches from the named remote only, updating its remote-tracking refs. No merge happens
        /// here; Pull fetches and merges.
        /// </summary>
        public void Fetch(GitRepository repository, GitRemote remote, GitHostProfile credentials = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(remote);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // Checks that the remote exists before any network work; a missing one throws
                // RemoteNotFound, which this handler does not wrap.
                var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote);
                // Uses the refspecs already configured for this remote, so exactly what its fetch
                // configuration maps is updated.
                var refSpecs = actualRemote.FetchRefSpecs.Select(x => x.Specification);
                var fetchOptions = new FetchOptions { CredentialsProvider = credentials?.CreateCredentialsHandler() };
                // The empty string is the reflog message for the updated refs.
                Commands.Fetch(repo, remote.Name, refSpecs, fetchOptions, string.Empty);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to fetch from {remote}. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Overwrites the branch's upstream on its remote with the local branch, even when this
        /// discards commits that exist only on the remote.
        /// </summary>
        public void ForcePush(GitRepository repository, GitBranch branch, GitHostProfile profile = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            WaitForLock();
            try
            {
                // Opens the repository directly instead of through CreateRepository, so a load
                // failure arrives as a LibGit2SharpException and gets this method's message.
                using var repo = new Repository(repository.Path);
                var localBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                var remoteName = localBranch.RemoteName;
                var remote = repo.Network.Remotes[remoteName] ?? throw TeamExceptionFactory.RemoteNotFoundException(remoteName);
                // The leading + forces the update. For a local main that tracks origin/main, the
                // spec is +refs/heads/main:refs/heads/main.
                var pushRefSpec = "+" + localBranch.CanonicalName + ":" + localBranch.UpstreamBranchCanonicalName;
                // As in the other network calls, a null profile means no credentials handler.
                var pushOptions = new PushOptions { CredentialsProvider = profile?.CreateCredentialsHandler() };
                repo.Network.Push(remote, pushRefSpec, pushOptions);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to force push branch {branch} to its remote. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Reads the whole blob as text. The reader decodes UTF-8 but, as StreamReader does by
        /// default, follows a byte order mark at the start. Disposing the reader also closes the
        /// blob stream.
        /// </summary>
        public string GetBlobContentText(GitRepository repository, string blobId)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(blobId);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // A blob id that is not found throws BlobNotFound, which passes through the
                // LibGit2Sharp-only handler unchanged.
                var blob = repo.Lookup<Blob>(blobId) ?? throw TeamExceptionFactory.BlobNotFoundException(blobId);
                using var streamReader = new StreamReader(blob.GetContentStream(), Encoding.UTF8);
                return streamReader.ReadToEnd();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve blob " + blobId + ". Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Diffs the commit against its first parent only. For a root commit the parent is null,
        /// the old tree is null, and every file shows as added. For a merge commit, only the
        /// difference to the first parent is reported.
        /// </summary>
        public IList<GitChangeEntry> GetChangesForCommit(GitRepository repository, GitCommit commit)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(commit);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var actualCommit = repo.Lookup<Commit>(commit.Id) ?? throw TeamExceptionFactory.CommitNotFoundException(commit.Id);
                var parent = actualCommit.Parents.FirstOrDefault();
                return repo.Diff
                    .Compare<TreeChanges>(parent?.Tree, actualCommit.Tree)
                    .Select(x => x.FromLibGit())
                    .ToList();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve commit details from repository. " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Unlike GetChangesForCommit, a missing commit does not throw. Lookup returns null, the
        /// null-conditional skips the conversion, and that null becomes the Optional result.
        /// </summary>
        public Optional<GitCommit> GetCommit(GitRepository repository, string commitId)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(commitId);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                return repo.Lookup<Commit>(commitId)?.FromLibGit();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve commit '" + commitId + "'. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitConflict GetConflict(GitRepository repository, string path)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // path is matched against the conflict entries in the index. When none matches,
                // ConflictNotFound is thrown and passes through the LibGit2Sharp-only handler
                // unchanged.
                var conflict = repo.Index.Conflicts[path] ?? throw TeamExceptionFactory.ConflictNotFoundException(path);
                return conflict.FromLibGit();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve conflict. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// A CommitFilter without IncludeReachableFrom starts at HEAD. The result is the newest
        /// commit reachable from HEAD by commit time, not the newest commit in the whole
        /// repository.
        /// </summary>
        public Optional<GitCommit> GetLastCommit(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var commitFilter = new CommitFilter { SortBy = CommitSortStrategies.Time };
                return repo.Commits.QueryBy(commitFilter).Select(x => x.FromLibGit()).FirstOrDefault();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve commits from repository. Reason " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Finds the branch being merged in. Returns null when no merge is in progress, when
        /// MERGE_HEAD is missing or empty, or when no branch tip equals the SHA it holds.
        /// </summary>
        public GitBranch GetMergeHead(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var mergeState = repo.Info.CurrentOperation;
                if (mergeState != CurrentOperation.Merge)
                {
                    return null;
                }

                // MERGE_HEAD holds the SHAs of the commits being merged, one per line. Only the
                // first line is read, so a merge of several heads looks only at the first one.
                var mergeHeadPath = repo.Info.Path + "\\MERGE_HEAD";
                if (!_fileService.FileExists(mergeHeadPath))
                {
                    return null;
                }

                var mergeHead = _fileService.ReadFirstLine(mergeHeadPath);
                if (mergeHead.IsNullOrEmpty())
                {
                    return null;
                }

                // Local and remote branches are both searched, and the first branch whose tip
                // matches is returned. When several branches point at that commit, the result
                // depends on enumeration order.
                return repo.Branches
                    .FirstOrDefault(x => x.Tip.Sha.Equals(mergeHead, StringComparison.OrdinalIgnoreCase))
                    ?.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve merge head. Reason " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns the index and the tracked files to HEAD. Untracked files stay in place, unlike
        /// in DiscardAllChanges.
        /// </summary>
        public void HardReset(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                repo.Reset(LibGit2Sharp.ResetMode.Hard);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to perform hard reset. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates a repository at path and returns it named after the last path segment. The lock
        /// is taken even though no existing repository is opened, which keeps the call ordered with
        /// other operations.
        /// </summary>
        public GitRepository Init(string path)
        {
            EnsureThat.Ensure.String.IsNotNullOrEmpty(path);

            WaitForLock();
            try
            {
                Repository.Init(path);
                return new GitRepository(Path.GetFileName(path), path);
            }
            catch (LibGit2SharpException ex)
            {
                throw TeamExceptionFactory.NewVersionControlException($"Failed to init repository at {path}.", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public bool IsMerging(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // True only for the Merge state; a rebase, cherry-pick or revert in progress
                // reports false.
                return repo.Info.CurrentOperation == CurrentOperation.Merge;
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to merge status. Reason " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public bool IsTracked(GitRepository repository, string filePath)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(filePath);

            var relativPath = filePath.GetRelativePath(repository.Path);
            // When GetRelativePath produces a path that climbs out with ..\, the file lies outside
            // the repository folder. The method returns false without opening the repository or
            // taking the lock.
            if (relativPath.StartsWith(@"..\", StringComparison.Ordinal))
            {
                return false;
            }

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var fileStatus = repo.RetrieveStatus(filePath);
                // Untracked, ignored and nonexistent files count as not tracked. Every other
                // status counts as tracked, including Unaltered and NewInIndex for a freshly
                // staged file.
                if (fileStatus == FileStatus.Nonexistent || fileStatus == FileStatus.NewInWorkdir || fileStatus == FileStatus.Ignored)
                {
                    return false;
                }

                return true;
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to merge status. Reason " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Lists local and remote branches together.
        /// </summary>
        public IList<GitBranch> ListBranches(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var result = repo.Branches.Select(x => x.FromLibGit(repository)).ToList();

                if (result.Any(x => x.IsHead))
                {
                    // Head is already in the list
                    return result;
                }

                // Reached only when no listed branch is the head. repo.Head is converted and
                // appended, so callers still see the current head.
                var unbornHead = repo.Head?.FromLibGit(repository);
                if (unbornHead != null)
                {
                    result.Add(unbornHead);
                }

                return result;
            }
            catch (Exception ex)
            {
                // This handler catches every exception, including load failures from
                // CreateRepository, and keeps only the message text.
                throw new VersionControlException("Failed to retrieve branches. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Looks at local branches only and works in two passes.
        /// </summary>
        public IList<GitBranch> ListBranchesContainingCommit(GitRepository repository, GitCommit commit)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(commit);

            var result = new List<GitBranch>();

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                foreach (var nonRemoteBranch in repo.Branches.Where(x => !x.IsRemote))
                {
                    // First, a cheap pass keeps branches whose tip is the commit itself. If any
                    // match, they are returned and the history walk is skipped. Example: for a
                    // commit at the tip of main, the result is just main, even when feature also
                    // contains it further down.
                    if (nonRemoteBranch.Tip.Sha.EqualsIgnoreCase(commit.Id))
                    {
                        result.Add(nonRemoteBranch.FromLibGit(repository));
                    }
                }

                if (result.Any())
                {
                    return result;
                }

                // Second pass: walks the whole history reachable from each local branch, one walk
                // per branch, and keeps every branch in which the commit appears anywhere.
                foreach (var nonRemoteBranch in repo.Branches.Where(x => !x.IsRemote))
                {
                    var filter = new CommitFilter { IncludeReachableFrom = nonRemoteBranch };
                    var matchingCommit = repo.Commits.QueryBy(filter).FirstOrDefault(x => x.Sha.EqualsIgnoreCase(commit.Id));
                    if (matchingCommit is not null)
                    {
                        result.Add(nonRemoteBranch.FromLibGit(repository));
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new VersionControlException("Failed to retrieve branches. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns every commit reachable from the branch's Tip, newest first by commit time. The
        /// whole history is loaded into the list.
        /// </summary>
        public IList<GitCommit> ListCommits(GitRepository repository, GitBranch branch)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var commitFilter = new CommitFilter { IncludeReachableFrom = branch.Tip, SortBy = CommitSortStrategies.Time };
                return repo.Commits.QueryBy(commitFilter).Select(x => x.FromLibGit()).ToList();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to retrieve commits for branch {branch}. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Same as the branch overload, but it starts at HEAD, because the filter has no
        /// IncludeReachableFrom.
        /// </summary>
        public IList<GitCommit> ListCommits(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                var commitFilter = new CommitFilter { SortBy = CommitSortStrategies.Time };
                using var repo = CreateRepository(repository.Path);
                return repo.Commits.QueryBy(commitFilter).Select(x => x.FromLibGit()).ToList();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve commits from repository. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<GitRemote> ListRemotes(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // Each remote is converted with the repository passed in, and any failure is
                // reduced to its message.
                return repo.Network.Remotes.Select(x => x.FromLibGit(repository)).ToList();
            }
            catch (Exception ex)
            {
                throw new VersionControlException("Failed to retrieve remote details. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<GitStash> ListStashes(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // Stashes come back in LibGit2Sharp's enumeration order. ApplyStash, PopStash and
                // DropStash take the Git stash index, where 0 is the most recent stash.
                return repo.Stashes
                    .Select(x => x.FromLibGit(repository))
                    .ToList();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve stashes from repository. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<GitTag> ListTags(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                // Opens the repository directly and catches every exception, so a load failure
                // also becomes this VersionControlException, with only its message kept.
                using var repo = new Repository(repository.Path);
                return repo.Tags.Select(x => x.FromLibGit(repository)).ToList();
            }
            catch (Exception ex)
            {
                throw new VersionControlException("Failed to retrieve tags from repository. " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Merges the named branch into the current HEAD. FastForwardStrategy.Default leaves the
        /// choice to the repository's merge.ff setting.
        /// </summary>
        public GitMergeStatus Merge(GitRepository repository, GitProfile profile, GitBranch branch)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var actualBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                // This signature is used only if the merge creates a commit.
                var signature = new Signature(profile.Name, profile.Email, DateTimeOffset.Now);
                var mergeOptions = new MergeOptions
                {
                    FastForwardStrategy = FastForwardStrategy.Default
                };
                var mergeResult = repo.Merge(actualBranch, signature, mergeOptions);
                // The library status tells whether HEAD was already up to date, was
                // fast-forwarded, got a merge commit, or stopped on conflicts.
                return mergeResult.Status.FromLibGit();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to merge {branch}.a {ex.Message}", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Checks the path by opening it as a repository and disposing it at once, so nothing stays
        /// open. Any failure, including a folder that is not a repository, goes to
        /// OpenRepositoryException.
        /// </summary>
        public GitRepository Open(string path)
        {
            EnsureThat.Ensure.String.IsNotNullOrEmpty(path);

            WaitForLock();
            try
            {
                using var _ = new Repository(path);
                return new GitRepository(Path.GetFileName(path), path) { LastOpened = DateTimeOffset.UtcNow };
            }
            catch (Exception ex)
            {
                throw TeamExceptionFactory.OpenRepositoryException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Applies the stash at index, and removes it from the stash list only when the apply
        /// succeeds.
        /// </summary>
        public GitApplyStashStatus PopStash(GitRepository repository, int index)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                return repo.Stashes.Pop(index).FromLibGit();
            }
            catch (Exception ex)
            {
                throw TeamExceptionFactory.NewVersionControlException($"Failed to pop stash at index {index}", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Fetches and merges the current branch's upstream. ToLibGit maps mergeStrategy to the
        /// fast-forward behaviour, and the profile signs any merge commit. The result is converted
        /// with FromLibgit.
        /// </summary>
        public MergeResult Pull(GitRepository repository, GitProfile profile, MergeStrategy mergeStrategy, GitHostProfile credentials = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);

            WaitForLock();
            try
            {
                // Opened directly, not through CreateRepository, so load failures get this
                // method's message.
                using var repo = new Repository(repository.Path);
                var pullOptions = new PullOptions
                {
                    FetchOptions = new FetchOptions { CredentialsProvider = credentials?.CreateCredentialsHandler() },
                    MergeOptions = new MergeOptions { FastForwardStrategy = mergeStrategy.ToLibGit() }
                };
                var signature = new Signature(profile.Name, profile.Email, DateTimeOffset.Now);
                return Commands.Pull(repo, signature, pullOptions).FromLibgit();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to pull from remote. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Pushes the local branch to the remote and upstream branch it is set to track, for
        /// example by SetUpstreamBranch or by Checkout of a remote branch. This is a normal push,
        /// not a forced one.
        /// </summary>
        public void Push(GitRepository repository, GitBranch branch, GitHostProfile credentials = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            WaitForLock();
            try
            {
                using var repo = new Repository(repository.Path);
                var localBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                var pushOptions = new PushOptions { CredentialsProvider = credentials?.CreateCredentialsHandler() };
                repo.Network.Push(localBranch, pushOptions);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to push branch {branch} to its remote. Reason {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The tag's canonical name is the whole refspec, for example refs/tags/v1.0. The remote
        /// therefore receives a tag with the same name.
        /// </summary>
        public void Push(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile credentials = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(remote);
            EnsureThat.Ensure.Any.IsNotNull(tag);

            WaitForLock();
            try
            {
                using var repo = new Repository(repository.Path);
                var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote.Name);
                var pushOptions = new PushOptions { CredentialsProvider = credentials?.CreateCredentialsHandler() };
                repo.Network.Push(actualRemote, tag.CanonicalName, pushOptions);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to push to remote " + remote.Name + ". " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Reads a file as it was at commitId. filePath is looked up in that commit's tree and must
        /// name a file, because the entry's target is cast to Blob.
        /// </summary>
        public string ReadFileContent(GitRepository repository, string commitId, string filePath)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(commitId);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(filePath);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var actualCommit = repo.Lookup<Commit>(commitId);
                // A path absent from the commit throws FileNotFoundInCommit, which the
                // LibGit2Sharp-only handler does not wrap.
                var treeEntry = actualCommit[filePath] ?? throw TeamExceptionFactory.FileNotFoundInCommit(commitId, filePath);
                var blob = (Blob)treeEntry.Target;
                return blob.GetContentText();
            }
            catch (LibGit2SharpException ex)
            {
                throw TeamExceptionFactory.NewVersionControlException("Failed to open " + filePath + ".", ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Removes the path from the index and deletes it from the working folder. The removal is
        /// staged for the next commit.
        /// </summary>
        public void RemoveFile(GitRepository repository, string filePath)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(filePath);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                Commands.Remove(repo, filePath, true);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to remove file '" + filePath + "'. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Deletes only the local ref named by FriendlyName, and nothing is pushed.
        /// RemoveRemoteBranch deletes the branch on a remote.
        /// </summary>
        public void RemoveBranch(GitRepository repository, GitBranch branch)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                repo.Branches.Remove(branch.FriendlyName);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to delete branch '{branch}'. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void RemoveRemote(GitRepository repository, GitRemote remote)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(remote);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                repo.Network.Remotes.Remove(remote.Name);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to remove the remote {remote}. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Deletes a branch on its remote by pushing an empty source to it. The remote is taken
        /// from the model branch's RemoteName.
        /// </summary>
        public void RemoveRemoteBranch(GitRepository repository, GitBranch branch, GitHostProfile authorization = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var remoteName = branch.RemoteName;
                var remoteBranchName = branch.FriendlyName.ParseBranchName();
                var remote = repo.Network.Remotes[remoteName] ?? throw TeamExceptionFactory.RemoteNotFoundException(remoteName);
                var pushOptions = new PushOptions { CredentialsProvider = authorization?.CreateCredentialsHandler() };
                // A refspec with nothing before the colon deletes the destination ref. With a
                // reduced name of feature, the spec is :refs/heads/feature.
                repo.Network.Push(remote, @":refs/heads/" + remoteBranchName, pushOptions);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to delete branch '{branch}'. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void RemoveTag(GitRepository repository, GitTag tag)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(tag);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // Deletes the local tag only; the remote RemoveTag overload deletes it from a
                // remote.
                repo.Tags.Remove(tag.FriendlyName);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to delete {tag} locally. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void RemoveTag(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile credentials = null)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(remote);
            EnsureThat.Ensure.Any.IsNotNull(tag);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote.Name);
                var pushOptions = new PushOptions { CredentialsProvider = credentials?.CreateCredentialsHandler() };
                // As with remote branches, an empty source deletes the ref: for tag v1.0 the spec
                // is :refs/tags/v1.0. The local tag is left untouched.
                repo.Network.Push(actualRemote, @":refs/tags/" + tag.FriendlyName, pushOptions);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to delete the " + tag.FriendlyName + " from " + remote.Name + ". " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitBranch RenameBranch(GitRepository repository, GitBranch branch, string newName)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(newName);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // The old GitBranch passed in still carries the previous name. Callers should use
                // the returned branch from here on.
                var renamedBranch = repo.Branches.Rename(branch.FriendlyName, newName);
                return renamedBranch.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to rename branch {branch}. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitRemote RenameRemote(GitRepository repository, string oldName, string newName)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(oldName);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(newName);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // Renames the remote in the repository's configuration and returns the converted
                // remote under its new name.
                var renamedRemote = repo.Network.Remotes.Rename(oldName, newName);
                return renamedRemote.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to rename the remote " + oldName + " to " + newName + ". Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Resets to HEAD's own tip, so the current commit stays the same. resetMode, mapped by
        /// ToGit, alone decides what happens to the index and the working folder.
        /// </summary>
        public void Reset(GitRepository repository, ResetMode resetMode)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = new Repository(repository.Path);
                var targetCommit = repo.Head.Tip;
                repo.Reset(resetMode.ToGit(), targetCommit);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to reset HEAD. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<FileStatusEntry> RetrieveStatus(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = new Repository(repository.Path);
                // IncludeUnaltered lists every tracked file, not only changed ones.
                // RecurseUntrackedDirs lists each untracked file inside new folders instead of one
                // entry per folder. The list can therefore be long for large repositories.
                var statusFilter = new StatusOptions { IncludeUntracked = true, IncludeUnaltered = true, RecurseUntrackedDirs = true };
                return repo.RetrieveStatus(statusFilter).Select(x => x.FromLibGit()).ToList();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to retrieve repository status. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Reverts the tip commit of the named branch. The revert is applied to the current HEAD,
        /// which need not be that branch.
        /// </summary>
        public GitCommit Revert(GitRepository repository, GitProfile profile, GitBranch branch)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);
            EnsureThat.Ensure.Any.IsNotNull(branch);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var actualBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                var commitId = actualBranch.Tip.Sha;
                var commit = repo.Lookup<Commit>(commitId) ?? throw TeamExceptionFactory.CommitNotFoundException(commitId);
                var signature = profile.ToGitSignature();
                var revertOptions = new RevertOptions();
                // If the revert stops on conflicts, Commit is null and null is returned, as in
                // the commit overload.
                return repo.Revert(commit, signature, revertOptions).Commit?.FromLibGit();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException($"Failed to revert branmch {branch}. Reason: {ex.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Reverts the given commit on the current HEAD. A commit id that is not found throws
        /// CommitNotFound, which this handler does not wrap.
        /// </summary>
        public GitCommit Revert(GitRepository repository, GitProfile profile, GitCommit commit)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(profile);
            EnsureThat.Ensure.Any.IsNotNull(commit);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var commitId = commit.Id;
                var actualCommit = repo.Lookup<Commit>(commitId) ?? throw TeamExceptionFactory.CommitNotFoundException(commitId);
                var signature = profile.ToGitSignature();
                var revertOptions = new RevertOptions();
                return repo.Revert(actualCommit, signature, revertOptions).Commit?.FromLibGit();
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to revert commit " + commit.Id.GetShortCommitId() + ". Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Writes the branch's tracking configuration and does not push or fetch.
        /// </summary>
        public GitBranch SetUpstreamBranch(GitRepository repository, GitRemote remote, GitBranch branch, string remoteBranchName)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(branch);
            EnsureThat.Ensure.Any.IsNotNull(remote);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(remoteBranchName);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote);
                var actualBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                // The branch's remote becomes the remote's name, and its upstream becomes
                // refs/heads/ plus remoteBranchName; for example, main gives refs/heads/main.
                var updatedBranch = repo.Branches.Update(actualBranch,
                    b => b.Remote = actualRemote.Name,
                    b => b.UpstreamBranch = @"refs/heads/" + remoteBranchName);

                return updatedBranch.FromLibGit(repository);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to set upstream branch. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Stages one path, taking its current state from the working folder into the index.
        /// </summary>
        public void Stage(GitRepository repository, string filePath)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(filePath);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                Commands.Stage(repo, filePath);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to stage " + filePath + ". Reason: " + ex.Message, ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Every path is staged in one call on a single opened repository.
        /// </summary>
        public void Stage(GitRepository repository, IEnumerable<string> files)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureArg.IsNotNull(files);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                Commands.Stage(repo, files);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to stage files. Reason: " + ex.Message, ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void StageAll(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // * is a pathspec that matches every path, so all changes are staged.
                Commands.Stage(repo, "*");
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to stage files. Reason: " + ex.Message, ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns the path's index entry to its HEAD state. The working copy is not changed.
        /// </summary>
        public void Unstage(GitRepository repository, string path)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(path);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                Commands.Unstage(repo, path);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to unstage " + path + ". " + ex.Message, ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Unstage(GitRepository repository, ICollection<string> files)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureArg.IsNotNull(files);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // Every path is unstaged in one call on a single opened repository.
                Commands.Unstage(repo, files);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to unstage files. " + ex.Message, ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void UnstageAll(GitRepository repository)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                // The * pathspec unstages every path and leaves the working files as they are.
                Commands.Unstage(repo, "*");
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to unstage files. Reason: " + ex.Message, ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Sets the fetch URL and the push URL to the same address, so a separate push URL set
        /// before is replaced.
        /// </summary>
        public void UpdateRemote(GitRepository repository, GitRemote remote, Uri newUri)
        {
            EnsureThat.Ensure.Any.IsNotNull(repository);
            EnsureThat.Ensure.Any.IsNotNull(remote);

            WaitForLock();
            try
            {
                using var repo = CreateRepository(repository.Path);
                repo.Network.Remotes.Update(remote.Name, updater =>
                {
                    updater.Url = newUri.AbsoluteUri;
                    updater.PushUrl = newUri.AbsoluteUri;
                });
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to update the remote. Reason: " + ex.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Stamped with the local time at the moment of the call. AddStash and both
        /// CreateAnnotatedTag overloads use it. It is static and takes no lock.
        /// </summary>
        public static Signature CreateSignatureFromProfile(GitProfile profile)
        {
            EnsureThat.Ensure.Any.IsNotNull(profile);
            return new Signature(profile.Name, profile.Email, DateTimeOffset.Now);
        }

        /// <summary>
        /// Loads the repository at the specified path. Translates exceptions from LibGit2Sharp
        /// into VersionControlExceptions.
        /// </summary>
        private static Repository CreateRepository(string path)
        {
            try
            {
                // Every method that opens the repository through here gets this message on a load
                // failure. Because this is a VersionControlException, the callers'
                // LibGit2SharpException handlers do not catch it again.
                return new Repository(path);
            }
            catch (LibGit2SharpException ex)
            {
                throw new VersionControlException("Failed to load repository at '" + path + "'. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks the CommitMerge message in three steps. First, the first line of MERGE_MSG when
        /// that file exists. Next, Merge branch: plus the branch name when MERGE_HEAD's first line
        /// matches a branch tip. Otherwise, a fixed text. Only the first line of MERGE_MSG is kept,
        /// so any further lines are dropped. It runs under the caller's lock.
        /// </summary>
        private string GetMergeMessage(Repository repo)
        {
            var mergeMessagePath = repo.Info.Path + @"\MERGE_MSG";
            if (_fileService.FileExists(mergeMessagePath))
            {
                return _fileService.ReadFirstLine(mergeMessagePath);
            }

            var mergeHeadPath = repo.Info.Path + @"\MERGE_HEAD";
            if (_fileService.FileExists(mergeHeadPath))
            {
                var mergeHead = _fileService.ReadFirstLine(mergeHeadPath);
                if (mergeHead.IsNotNullOrEmpty())
                {
                    // Searches local and remote branches alike, so the name can carry a remote
                    // prefix, as in Merge branch: origin/feature.
                    var mergeBranch = repo.Branches.FirstOrDefault(x => x.Tip.Sha.Equals(mergeHead, StringComparison.OrdinalIgnoreCase));
                    if (mergeBranch != null)
                    {
                        return "Merge branch: " + mergeBranch.FriendlyName;
                    }
                }
            }

            return "Resolving merge conflict.";
        }

        /// <summary>
        /// Given the 'actual' name of a remote branch (eg. origin/feature), return the local
        /// name if the integration branch (eg. feature).
        /// </summary>
        private static string GetTrackingBranchName(string remoteBranchName)
        {
            // A name without a slash comes back unchanged; for example, main gives main.
            var slashIndex = remoteBranchName.IndexOf('/');
            if (slashIndex != -1)
            {
                return remoteBranchName.Substring(slashIndex + 1);
            }

            return remoteBranchName;
        }

        private void ReleaseLock()
        {
            // Skipped after Dispose, because the semaphore no longer exists by then.
            if (!_isDisposed)
            {
                _semaphore?.Release();
            }
        }

        private void ThrowIfCloneDestinationIsInvalid(string path)
        {
            // A missing folder passes, and so does an existing empty one; only an existing folder
            // with content is rejected.
            if (_fileService.DirectoryExisits(path) && !_fileService.IsDirectoryEmpty(path))
            {
                throw new VersionControlException($"The folder '{path}' exists and is not empty.");
            }
        }

        private void WaitForLock()
        {
            // Waits without a timeout until the current holder calls ReleaseLock.
            if (!_isDisposed)
            {
                _semaphore.Wait();
            }
        }
    }
}
