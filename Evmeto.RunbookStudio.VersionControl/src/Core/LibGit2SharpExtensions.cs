using System;
using System.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using EnsureThat;
using LibGit2Sharp.Handlers;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    /// <summary>
    /// Extensions for LibGit2Sharp
    /// </summary>
    public static class LibGit2SharpExtensions
    {
        /// <summary>
        /// Creates a credentials handler from the supplied profile.
        /// </summary>
        /// <param name="profile">The profile to create a handler for.</param>
        /// <returns>A credentials handler.</returns>
        public static CredentialsHandler CreateCredentialsHandler(this GitHostProfile profile)
        {
            Ensure.Any.IsNotNull(profile, nameof(profile));

            // The token takes priority over a user name and password when both are set. It fills
            // both the user name and the password, which is enough for hosts that accept a token
            // in either field.
            if (profile.PersonalAccessToken.IsNotNullOrEmpty())
            {
                // The lambdas capture the profile itself, so the profile's values are read each
                // time credentials are requested, not when the handler is built.
                return (url, usernameFromUrl, types) => new LibGit2Sharp.UsernamePasswordCredentials
                {
                    Username = profile.PersonalAccessToken,
                    Password = profile.PersonalAccessToken
                };
            }
            else if (profile.Password.IsNotNullOrEmpty())
            {
                return (url, usernameFromUrl, types) => new LibGit2Sharp.UsernamePasswordCredentials
                {
                    Username = profile.UserName,
                    Password = profile.Password
                };
            }

            // With neither a token nor a password, default credentials are returned and
            // authentication is left to the system.
            return (url, usernameFromUrl, types) => new LibGit2Sharp.DefaultCredentials();
        }

        /// <summary>
        ///     Converts the LibGit2Sharp ResetMode to a library model.
        /// </summary>
        /// <param name="source">The source value.</param>
        /// <returns>The library value.</returns>
        public static ResetMode FromGit(this LibGit2Sharp.ResetMode source)
        {
            // Any reset mode other than Hard, Mixed or Soft throws, so adding a mode needs a case
            // here and in ToGit.
            return source switch
            {
                LibGit2Sharp.ResetMode.Hard => ResetMode.Hard,
                LibGit2Sharp.ResetMode.Mixed => ResetMode.Mixed,
                LibGit2Sharp.ResetMode.Soft => ResetMode.Soft,
                _ => throw new System.ArgumentOutOfRangeException($"The value {source} is out of range.")
            };
        }

        /// <summary>
        ///     Converts the LibGit2Sharp FileStatus to a library model.
        /// </summary>
        /// <param name="status">The source value.</param>
        /// <returns>The library value.</returns>
        public static GitFileStatus FromGit(this LibGit2Sharp.FileStatus status)
        {
            // Unaltered is zero in the flag enum, so it needs an equality test; a bitwise test
            // against zero would match every value.
            if (status == LibGit2Sharp.FileStatus.Unaltered)
            {
                return GitFileStatus.Unaltered;
            }

            // Checked before the index and workdir flags, so a nonexistent file is never reported
            // as changed.
            if ((status & LibGit2Sharp.FileStatus.Nonexistent) == LibGit2Sharp.FileStatus.Nonexistent)
            {
                return GitFileStatus.Nonexistent;
            }

            // The order of these checks sets the priority when several flags are set at once.
            // Index (staged) states win over workdir states, so a file staged as new and then
            // edited maps to NewInIndex, not ModifiedInWorkdir. Reordering the checks changes the
            // result for combined flags.
            if ((status & LibGit2Sharp.FileStatus.NewInIndex) == LibGit2Sharp.FileStatus.NewInIndex)
            {
                return GitFileStatus.NewInIndex;
            }

            if ((status & LibGit2Sharp.FileStatus.ModifiedInIndex) == LibGit2Sharp.FileStatus.ModifiedInIndex)
            {
                return GitFileStatus.ModifiedInIndex;
            }

            if ((status & LibGit2Sharp.FileStatus.DeletedFromIndex) == LibGit2Sharp.FileStatus.DeletedFromIndex)
            {
                return GitFileStatus.DeletedFromIndex;
            }

            if ((status & LibGit2Sharp.FileStatus.RenamedInIndex) == LibGit2Sharp.FileStatus.RenamedInIndex)
            {
                return GitFileStatus.RenamedInIndex;
            }

            if ((status & LibGit2Sharp.FileStatus.TypeChangeInIndex) == LibGit2Sharp.FileStatus.TypeChangeInIndex)
            {
                return GitFileStatus.TypeChangeInIndex;
            }

            // NewInWorkdir maps to Untracked, the only flag here whose library name differs from
            // the LibGit2Sharp name.
            if ((status & LibGit2Sharp.FileStatus.NewInWorkdir) == LibGit2Sharp.FileStatus.NewInWorkdir)
            {
                return GitFileStatus.Untracked;
            }

            if ((status & LibGit2Sharp.FileStatus.ModifiedInWorkdir) == LibGit2Sharp.FileStatus.ModifiedInWorkdir)
            {
                return GitFileStatus.ModifiedInWorkdir;
            }

            if ((status & LibGit2Sharp.FileStatus.DeletedFromWorkdir) == LibGit2Sharp.FileStatus.DeletedFromWorkdir)
            {
                return GitFileStatus.DeletedFromWorkdir;
            }

            if ((status & LibGit2Sharp.FileStatus.TypeChangeInWorkdir) == LibGit2Sharp.FileStatus.TypeChangeInWorkdir)
            {
                return GitFileStatus.TypeChangeInWorkdir;
            }

            if ((status & LibGit2Sharp.FileStatus.RenamedInWorkdir) == LibGit2Sharp.FileStatus.RenamedInWorkdir)
            {
                return GitFileStatus.RenamedInWorkdir;
            }

            if ((status & LibGit2Sharp.FileStatus.Unreadable) == LibGit2Sharp.FileStatus.Unreadable)
            {
                return GitFileStatus.Unreadable;
            }

            // Ignored and Conflicted are checked last, so a value that also carries any staged or
            // workdir change flag is reported as that change instead.
            if ((status & LibGit2Sharp.FileStatus.Ignored) == LibGit2Sharp.FileStatus.Ignored)
            {
                return GitFileStatus.Ignored;
            }

            if ((status & LibGit2Sharp.FileStatus.Conflicted) == LibGit2Sharp.FileStatus.Conflicted)
            {
                return GitFileStatus.Conflicted;
            }

            // Reached only for flag combinations that none of the checks above match; such a value
            // is treated as unaltered and no exception is raised.
            return GitFileStatus.Unaltered;
        }

        /// <summary>
        ///     Converts the LibGit2 merge result to a library object.
        /// </summary>
        /// <param name="source">The source value.</param>
        /// <returns>The library value.</returns>
        public static MergeResult FromLibgit(this LibGit2Sharp.MergeResult source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            // Commit can be null, for example when a merge is up to date or stops on conflicts, so
            // the result may carry no commit.
            return new MergeResult(source.Commit?.FromLibGit(), source.Status.FromLibGit());
        }

        /// <summary>
        ///     Converts the LibGit2Sharp commit to a library model.
        /// </summary>
        /// <param name="source">The repositories.</param>
        /// <returns>The library value.</returns>
        public static GitCommit FromLibGit(this LibGit2Sharp.Commit source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            return new GitCommit
            {
                Id = source.Sha,
                ParentId = source.Parents.FirstOrDefault()?.Sha,
                CommittedOn = source.Committer.When,
                CommitterEmail = source.Committer.Email,
                CommittedBy = source.Committer.Name,
                ShortMessage = source.MessageShort,
                Message = source.Message
            };
        }

        /// <summary>
        ///     Converts the LibGit2Sharp branch to a library model.
        /// </summary>
        /// <param name="source">The source value.</param>
        /// <param name="repository">The repository the branch belongs to.</param>
        /// <returns>The library value.</returns>
        public static GitBranch FromLibGit(this LibGit2Sharp.Branch source, GitRepository repository)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            // A detached HEAD shows up as a branch with this exact canonical name. It is reported
            // as "HEAD" under both names. Its tip is read without a null check, unlike the branch
            // below.
            if (source.CanonicalName.Equals("(no branch)", StringComparison.Ordinal))
            {
                return new GitBranch(repository,
                    "HEAD",
                    "HEAD",
                    source.Tip.Sha)
                {
                    IsHead = source.IsCurrentRepositoryHead,
                    IsDetached = true
                };
            }
            else if (source.Tip == null)
            {
                return null;
            }

            var branch = new GitBranch(repository,
                source.CanonicalName,
                source.FriendlyName,
                source.Tip.Sha)
            {
                IsRemote = source.IsRemote,
                IsHead = source.IsCurrentRepositoryHead,
                IsTracking = source.IsTracking,
                RemoteName = source.RemoteName
            };

            // Remote branches keep the tracking fields unset. Only local branches can track an
            // upstream.
            if (branch.IsRemote)
            {
                return branch;
            }

            // Untracked local branches get empty strings for the tracked names, not null. AheadBy
            // and BehindBy stay null when there are no tracking details.
            branch.TrackedBranchFriendlyName = source.TrackedBranch?.FriendlyName?? string.Empty;
            branch.TrackedBranchCanonicalName = source.TrackedBranch?.CanonicalName ?? string.Empty;
            branch.AheadBy = source.TrackingDetails?.AheadBy;
            branch.BehindBy = source.TrackingDetails?.BehindBy;
            branch.UpstreamBranchCanonicalName = source.UpstreamBranchCanonicalName;

            return branch;
        }

        /// <summary>
        ///     Converts the LibGit2Sharp tag to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="repository">The repository the tag belongs to.</param>
        /// <returns>The library value.</returns>
        public static GitTag FromLibGit(this LibGit2Sharp.Tag source, GitRepository repository)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            // Only annotated tags carry an annotation. Lightweight tags pass null.
            var annotation = source.IsAnnotated ? source.Annotation.FromLibGit() : null;
            return new GitTag(repository,
                source.CanonicalName,
                source.FriendlyName,
                source.Target.Sha,
                annotation);
        }

        /// <summary>
        ///     Converts the LibGit2Sharp annotation to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitTagAnnotation FromLibGit(this LibGit2Sharp.TagAnnotation source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            return new GitTagAnnotation(source.Tagger.FromLibGit(), source.Message);
        }

        /// <summary>
        ///     Converts the LibGit2Sharp change to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitChangeEntry FromLibGit(this LibGit2Sharp.TreeEntryChanges source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            var entry = new GitChangeEntry();

            entry.Name = source.Path;
            entry.Exists = source.Exists;
            entry.Id = source.Oid.ToString();
            entry.OldId = source.OldOid.ToString();
            entry.OldPath = source.OldPath;
            entry.Path = source.Path;
            entry.Status = source.Status.FromLibGit();

            return entry;
        }

        /// <summary>
        ///     Converts the LibGit2Sharp changekind to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitChangeKind FromLibGit(this LibGit2Sharp.ChangeKind source)
        {
            switch (source)
            {
                case LibGit2Sharp.ChangeKind.Added: return GitChangeKind.Added;
                case LibGit2Sharp.ChangeKind.Conflicted: return GitChangeKind.Conflicted;
                case LibGit2Sharp.ChangeKind.Copied: return GitChangeKind.Copied;
                case LibGit2Sharp.ChangeKind.Deleted: return GitChangeKind.Deleted;
                case LibGit2Sharp.ChangeKind.Ignored: return GitChangeKind.Ignored;
                case LibGit2Sharp.ChangeKind.Modified: return GitChangeKind.Modified;
                case LibGit2Sharp.ChangeKind.Renamed: return GitChangeKind.Renamed;
                case LibGit2Sharp.ChangeKind.TypeChanged: return GitChangeKind.TypeChanged;
                case LibGit2Sharp.ChangeKind.Unmodified: return GitChangeKind.Unmodified;
                case LibGit2Sharp.ChangeKind.Unreadable: return GitChangeKind.Unreadable;
                case LibGit2Sharp.ChangeKind.Untracked: return GitChangeKind.Untracked;
            }

            // Unlike the other enum converters, an unknown change kind raises
            // VersionControlException rather than ArgumentOutOfRangeException.
            throw new VersionControlException($"The value {source} is not a recognised type of change.");
        }

        /// <summary>
        /// Converts the LibGit2Sharp status entry to a library model.
        /// </summary>
        /// <param name="source">The source value.</param>
        /// <returns>The library value.</returns>
        public static FileStatusEntry FromLibGit(this LibGit2Sharp.StatusEntry source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            var status = source.State.FromGit();
            return new FileStatusEntry(source.FilePath, status);
        }

        /// <summary>
        ///     Converts the LibGit2Sharp signature to a library model.
        /// </summary>
        /// <param name="source">The signature.</param>
        /// <returns>The library value.</returns>
        public static GitSignature FromLibGit(this LibGit2Sharp.Signature source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            return new GitSignature(source.Name, source.Email, source.When);
        }

        /// <summary>
        ///     Converts the LibGit2Sharp conflict to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitConflict FromLibGit(this LibGit2Sharp.Conflict source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            // Any side of a conflict can be missing, such as when a file was added on only one
            // side. Missing sides pass null.
            var ancestorEntry = source.Ancestor?.FromLibGit();
            var oursEntry = source.Ours?.FromLibGit();
            var theirEntry = source.Theirs?.FromLibGit();

            return new GitConflict(ancestorEntry, oursEntry, theirEntry);
        }

        /// <summary>
        ///     Converts the LibGit2Sharp stash to a library model.
        /// </summary>
        /// <param name="source">The source entry.</param>
        /// <param name="repository">The repository.</param>
        /// <returns>The library value.</returns>
        public static GitStash FromLibGit(this LibGit2Sharp.Stash source, GitRepository repository)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            // Trailing whitespace, including the newline a stash message can end with, is trimmed
            // before the message is stored.
            return new GitStash(repository, source.CanonicalName, source.Message.TrimEnd());
        }

        /// <summary>
        ///     Converts the LibGit2Sharp index entry to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitIndexEntry FromLibGit(this LibGit2Sharp.IndexEntry source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            return new GitIndexEntry(source.Id.Sha, source.Path);
        }

        /// <summary>
        ///     Converts the library ResetMode to a LibGit2Sharp object..
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The LibGit2Sharp value.</returns>
        public static LibGit2Sharp.ResetMode ToGit(this ResetMode source)
        {
            switch (source)
            {
                case ResetMode.Hard: return LibGit2Sharp.ResetMode.Hard;
                case ResetMode.Mixed: return LibGit2Sharp.ResetMode.Mixed;
                case ResetMode.Soft: return LibGit2Sharp.ResetMode.Soft;
            }

            throw new System.ArgumentOutOfRangeException($"The value {source} is out of range.");
        }

        /// <summary>
        /// Converts the library typer to a LibGit2Sharp signature.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The signature.</returns>
        public static LibGit2Sharp.Signature ToGitSignature(this GitProfile profile)
        {
            Ensure.Any.IsNotNull(profile, nameof(profile));
            // The time is taken at conversion, so each call gives a new timestamp. Build the
            // signature just before the commit or merge that uses it.
            return new LibGit2Sharp.Signature(profile.Name, profile.Email, DateTimeOffset.Now);
        }

        /// <summary>
        /// Converts the library type to a LibGit2Sharp signature.
        /// </summary>
        /// <param name="signature">The signature.</param>
        /// <returns>The signature.</returns>
        public static LibGit2Sharp.Signature ToLibGit(this GitSignature signature)
        {
            Ensure.Any.IsNotNull(signature, nameof(signature));
            return new LibGit2Sharp.Signature(signature.Name, signature.Email, signature.When);
        }

        /// <summary>
        /// Converts the library type to a LibGit2Sharp FastForwardStrategy.
        /// </summary>
        /// <param name="value">The source value.</param>
        /// <returns>The FastForwardStrategy.</returns>
        public static LibGit2Sharp.FastForwardStrategy ToLibGit(this MergeStrategy value)
        {
            switch (value)
            {
                case MergeStrategy.Default: return LibGit2Sharp.FastForwardStrategy.Default;
                case MergeStrategy.FastForwardOnly: return LibGit2Sharp.FastForwardStrategy.FastForwardOnly;
                case MergeStrategy.NoFastForward: return LibGit2Sharp.FastForwardStrategy.NoFastForward;
                default: throw new ArgumentOutOfRangeException(nameof(value));
            }
        }

        /// <summary>
        ///     Converts the LibGit2Sharp CherryPickResult to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitCherryPickResult FromLibGit(this LibGit2Sharp.CherryPickResult source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            // As with merges, a cherry-pick that stops on conflicts may produce no commit, so the
            // commit may be null.
            return new GitCherryPickResult(source.Commit?.FromLibGit(), source.Status.FromLibGit());
        }

        /// <summary>
        ///     Converts the LibGit2Sharp CherryPickStatus to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitCherryPickStatus FromLibGit(this LibGit2Sharp.CherryPickStatus source)
        {
            switch (source)
            {
                case LibGit2Sharp.CherryPickStatus.CherryPicked: return GitCherryPickStatus.CherryPicked;
                case LibGit2Sharp.CherryPickStatus.Conflicts: return GitCherryPickStatus.Conflicts;
            }

            // Only CherryPicked and Conflicts are mapped. Any other status throws.
            throw new ArgumentOutOfRangeException($"The value {source} is not a cherry pick status");
        }

        /// <summary>
        ///     Converts the LibGit2Sharp MergeStatus to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitMergeStatus FromLibGit(this LibGit2Sharp.MergeStatus source)
        {
            switch (source)
            {
                case LibGit2Sharp.MergeStatus.Conflicts: return GitMergeStatus.Conflicts;
                case LibGit2Sharp.MergeStatus.FastForward: return GitMergeStatus.FastForward;
                case LibGit2Sharp.MergeStatus.NonFastForward: return GitMergeStatus.NonFastForward;
                case LibGit2Sharp.MergeStatus.UpToDate: return GitMergeStatus.UpToDate;
            }

            throw new ArgumentOutOfRangeException($"The value {source} is not a valid merge status");
        }

        /// <summary>
        ///     Converts the LibGit2Sharp StashApplyStatus to a library model.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The library value.</returns>
        public static GitApplyStashStatus FromLibGit(this LibGit2Sharp.StashApplyStatus source)
        {
            switch (source)
            {
                case LibGit2Sharp.StashApplyStatus.Applied: return GitApplyStashStatus.Applied;
                case LibGit2Sharp.StashApplyStatus.Conflicts: return GitApplyStashStatus.Conflicts;
                case LibGit2Sharp.StashApplyStatus.NotFound: return GitApplyStashStatus.NotFound;
                case LibGit2Sharp.StashApplyStatus.UncommittedChanges: return GitApplyStashStatus.UncommittedChanges;
            }

            throw new ArgumentOutOfRangeException($"The value {source} is not a valid apply stash status");
        }

        /// <summary>
        ///     Converts a LibGit2Sharp remote to a library object.
        /// </summary>
        /// <param name="source">The object to convert.</param>
        /// <param name="repository">The repository that the remote belongs to.</param>
        /// <returns>The library value.</returns>
        public static GitRemote FromLibGit(this LibGit2Sharp.Remote source, GitRepository repository)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(repository, nameof(repository));

            // The Uri constructor throws on a null or malformed URL. That includes a push URL that
            // is not set.
            return new GitRemote(repository, source.Name)
            {
                Url = new Uri(source.Url),
                PushUrl = new Uri(source.PushUrl)
            };
        }
    }
}
