namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using EnsureThat;
    using Factories;
    using JetBrains.Annotations;
    using Models.Team;
    using ReactiveUI;
    using RunbookStudio.VersionControl;

    /// <summary>
    ///     View model class for Git commit details.
    /// </summary>
    [UsedImplicitly]
    public sealed class GitCommitDetailsViewModel : ReactiveObject, IGitCommitDetailsViewModel
    {
        /// <summary>Initializes a new instance of the <see cref="GitCommitDetailsViewModel" /> class.</summary>
        /// <param name="commit">The commit.</param>
        /// <param name="teamService">The team service.</param>
        /// <param name="viewModelFactory">The view model factory.</param>
        public GitCommitDetailsViewModel(GitCommit commit, ITeamService teamService, IViewModelFactory viewModelFactory)
        {
            Ensure.Any.IsNotNull(commit, nameof(commit));

            Ensure.Any.IsNotNull(teamService, nameof(teamService));

            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Each change entry is wrapped once here, so the counts below are taken from this same
            // collection and always add up to no more than ChangeCount.
            ObservableCollection<IGitChangeEntryViewModel> changes =
                new ObservableCollection<IGitChangeEntryViewModel>(teamService.GetChangesForCommit(commit)
                                                                              .Select(changeEntry => viewModelFactory
                                                                                  .CreateGitChangeEntryViewModel(
                                                                                      commit,
                                                                                      changeEntry)));

            // Substring throws if the id is shorter than seven characters; a full Git hash is 40
            // hex digits, so "3f9a2c1e..." shows as "3f9a2c1".
            CommitId      = commit.Id.Substring(0, GitNameExtensions.ShortCommitIdLength);
            CommittedBy   = commit.CommittedBy;
            CommitterEmail = commit.CommitterEmail;
            // The invariant culture keeps the text the same on every machine, for example "Mar 4,
            // 2021 3:07:09 PM".
            CommitedOn    = commit.CommittedOn.ToString("MMM d, yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
            // The body is shown apart from ShortMessage, so the first line is left out here to
            // avoid showing it twice.
            Message       = FormatMessage(commit.Message);
            ShortMessage  = commit.ShortMessage;

            Changes      = new ReadOnlyObservableCollection<IGitChangeEntryViewModel>(changes);
            ChangeCount  = changes.Count;
            // Any change kind other than these four is counted only in ChangeCount.
            AddedCount   = changes.Count(x => x.ChangeStatus == GitChangeKind.Added);
            ModifiedCount = changes.Count(x => x.ChangeStatus == GitChangeKind.Modified);
            RenamedCount = changes.Count(x => x.ChangeStatus == GitChangeKind.Renamed);
            RemovedCount = changes.Count(x => x.ChangeStatus == GitChangeKind.Deleted);
        }

        /// <summary>Gets or sets the commit id.</summary>
        /// <value>The commit id.</value>
        public string CommitId { get; }

        /// <summary>Gets or sets the committed by.</summary>
        /// <value>The committed by.</value>
        public string CommittedBy { get; }

        /// <summary>Gets the committer email.</summary>
        /// <value>The committer email.</value>
        public string CommitterEmail { get; }

        /// <summary>Gets or sets the commited on.</summary>
        /// <value>The commited on.</value>
        public string CommitedOn { get; }

        /// <summary>Gets or sets the message.</summary>
        /// <value>The message.</value>
        public string Message { get; }

        /// <summary>Gets the short message.</summary>
        /// <value>The short message.</value>
        public string ShortMessage { get; }

        /// <summary>Gets or sets the changes.</summary>
        /// <value>The changes.</value>
        public ReadOnlyObservableCollection<IGitChangeEntryViewModel> Changes { get; }

        /// <summary>Gets or sets the count of changes.</summary>
        /// <value>The count of changes.</value>
        public int ChangeCount { get; }

        /// <summary>Gets or sets the count of added items.</summary>
        /// <value>The count of added items.</value>
        public int AddedCount { get; }

        /// <summary>Gets or sets the count of modified items.</summary>
        /// <value>The count modified items.</value>
        public int ModifiedCount { get; }

        /// <summary>Gets or sets the count of renamed items.</summary>
        /// <value>The count of renamed items.</value>
        public int RenamedCount { get; }

        /// <summary>Gets or sets the count of removed items.</summary>
        /// <value>The count of removed items.</value>
        public int RemovedCount { get; }

        /// <summary>
        /// Returns the message without its first line and trimmed; a one-line message gives an
        /// empty string. StringReader throws on a null message.
        /// </summary>
        private static string FormatMessage(string message)
        {
            using (StringReader reader = new StringReader(message))
            {
                // skip the first line; it is the shortMessage
                reader.ReadLine();

                return reader.ReadToEnd()
                             .Trim();
            }
        }
    }
}
