namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Globalization;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Threading.Tasks;
    using Common.Extensions;
    using DynamicData.Kernel;
    using EnsureThat;
    using Extensions;
    using Interfaces;
    using JetBrains.Annotations;
    using Models.Team;
    using ReactiveUI;
    using RunbookStudio.VersionControl;
    using Services;
    using IFileService = Services.IFileService;

    /// <summary>
    ///     View model class for Git commit summaries.
    /// </summary>
    [UsedImplicitly]
    public sealed class GitCommitSummaryViewModel : ReactiveObject, IGitCommitSummaryViewModel
    {
        private readonly IDisposable _cleanUp;
        private readonly IDialogService _dialogService;
        private readonly IDocumentManager _documentManager;
        private readonly IMessageService _messageService;
        private readonly ITeamService _teamService;

        private bool _isSelected;

        /// <summary>Initializes a new instance of the <see cref="GitCommitSummaryViewModel" /> class.</summary>
        /// <param name="commit">The commit.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="messageService">The message service.</param>
        /// <param name="teamService">The team service.</param>
        public GitCommitSummaryViewModel(GitCommit       commit,
                                         IDialogService  dialogService,
                                         IDocumentManager documentManager,
                                         IFileService    fileService,
                                         IMessageService messageService,
                                         ITeamService    teamService)
        {
            Commit           = Ensure.Any.IsNotNull(commit, nameof(commit));
            _dialogService   = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            _teamService     = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _messageService  = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            Ensure.Any.IsNotNull(fileService, nameof(fileService));

            CommittedBy = commit.CommittedBy;
            // Only the date is shown in the list, in the invariant culture so it reads the same
            // everywhere, for example "Mar 4, 2021".
            CommittedOn = commit.CommittedOn.ToString("MMM d, yyyy", CultureInfo.InvariantCulture);
            Message     = commit.ShortMessage;
            Profile     = teamService.Profiles.Lookup(commit.CommittedBy, commit.CommitterEmail)
                                     .ValueOr(CreateAnonymousProfile);

            Checkout = ReactiveCommand.CreateFromTask(OnCheckout);

            CherryPick = ReactiveCommand.CreateFromTask(OnCherryPick);

            CopyCommitIdToClipboard = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(commit.Id));

            CreateBranch = ReactiveCommand.Create(OnCreateBranch);

            CreateTag = ReactiveCommand.Create(OnCreateTag);

            CreateAnnotatedTag = ReactiveCommand.Create(OnCreateAnnotatedTag);

            // Revert is enabled only while the team service has a non-null active profile.
            var canRevert = teamService.WhenAnyValue(x => x.ActiveProfile)
                                       .SelectNotNull();

            Revert = ReactiveCommand.Create(OnRevert, canRevert);

            // Only the Revert command is disposed in Dispose; the other commands take no outside
            // observable as a condition.
            _cleanUp = Revert;
        }

        /// <summary>Gets the create annotated tag.</summary>
        /// <value>The create annotated tag.</value>
        public ReactiveCommand<Unit, Unit> CreateAnnotatedTag { get; }

        /// <summary>Gets the create branch.</summary>
        /// <value>The create branch.</value>
        public ReactiveCommand<Unit, Unit> CreateBranch { get; }

        /// <summary>Gets the create tag.</summary>
        /// <value>The create tag.</value>
        public ReactiveCommand<Unit, Unit> CreateTag { get; }

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() => _cleanUp.Dispose();

        /// <summary>Gets the cherry pick.</summary>
        /// <value>The cherry pick.</value>
        public ReactiveCommand<Unit, Unit> CherryPick { get; }

        /// <summary>Gets the checkout.</summary>
        /// <value>The checkout.</value>
        public ReactiveCommand<Unit, Unit> Checkout { get; }

        /// <summary>Gets the commit.</summary>
        /// <value>The commit.</value>
        public GitCommit Commit { get; }

        /// <summary>Gets the copy commit identifier to clipboard.</summary>
        /// <value>The copy commit identifier to clipboard.</value>
        public ReactiveCommand<Unit, Unit> CopyCommitIdToClipboard { get; }

        /// <summary>Gets or sets the committed by.</summary>
        /// <value>The committed by.</value>
        public string CommittedBy { get; }

        /// <summary>Gets or sets the commited on.</summary>
        /// <value>The commited on.</value>
        public string CommittedOn { get; }

        /// <summary>Gets or sets a value indicating whether this instance is selected.</summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        /// <summary>Gets or sets the message.</summary>
        /// <value>The message.</value>
        public string Message { get; }

        /// <summary>Gets or sets the profile.</summary>
        /// <value>The profile.</value>
        public GitProfile Profile { get; }

        /// <summary>Gets the revert.</summary>
        /// <value>The revert.</value>
        public ReactiveCommand<Unit, Unit> Revert { get; }

        /// <summary>Updates the context menu.</summary>
        /// <param name="contextMenu">The context menu.</param>
        public void UpdateContextMenu(Infragistics.Controls.Menus.XamContextMenu contextMenu)
        {
            // The menu is rebuilt each time it opens, so it is cleared first to avoid adding the
            // items twice.
            ContextMenuBuilder contextMenuBuilder = new ContextMenuBuilder(contextMenu);
            contextMenuBuilder.Clear();

            contextMenuBuilder.AddMenuItem("Checkout this commit", Checkout);
            contextMenuBuilder.AddSeparator();
            contextMenuBuilder.AddMenuItem("Create branch here", CreateBranch);

            // If this is the latest commit of the user's active branch, they cannot cherry-pick
            if (_teamService.Branches.Head.Tip != Commit.Id)
            {
                contextMenuBuilder.AddMenuItem("Cherry pick this commit", CherryPick);
            }

            contextMenuBuilder.AddMenuItem("Revert", Revert);
            contextMenuBuilder.AddSeparator();

            contextMenuBuilder.AddMenuItem("Copy commit ID to clipboard", CopyCommitIdToClipboard);

            contextMenuBuilder.AddSeparator();
            contextMenuBuilder.AddMenuItem("Create tag here", CreateTag);
            contextMenuBuilder.AddMenuItem("Create annotated tag here", CreateAnnotatedTag);
        }

        private GitProfile CreateAnonymousProfile()
        {
            return new GitProfile("Anonymous", Commit.CommittedBy, Commit.CommitterEmail);
        }

        /// <summary>
        /// The outcome is reported through the message service. Documents are reloaded only after a
        /// clean cherry-pick; after a conflict the files are left as they are for manual
        /// resolution.
        /// </summary>
        private async Task OnCherryPick()
        {
            try
            {
                GitCherryPickResult result = _teamService.CherryPick(Commit);

                // Any status other than these two shows no message.
                switch (result.Status)
                {
                    case GitCherryPickStatus.CherryPicked:
                        ShowInfo($"Successfully cherry picked comit {Commit}.");
                        await _documentManager.ReloadAllTrackedDocumentsAsync(false);
                        break;

                    case GitCherryPickStatus.Conflicts:
                        ShowWarning($"There were conflicts cherry picking commit {Commit} that must be resolved manually.");
                        break;
                }
            }
            catch (VersionControlException exception)
            {
                ShowError(exception.Message);
            }
        }

        private async Task OnCheckout()
        {
            try
            {
                // The tracked documents are reloaded after checkout so that open editors show the
                // files of the checked-out commit.
                _teamService.Checkout(Commit);
                await _documentManager.ReloadAllTrackedDocumentsAsync(false);
            }
            catch (VersionControlException exception)
            {
                ShowError(exception.Message);
            }
        }

        private void OnCreateAnnotatedTag()
        {
            _dialogService.ShowAddAnnotatedTagDialog(Commit.Id);
        }

        private void OnCreateBranch() => _dialogService.ShowAddBranchHereDialog(Commit);

        private void OnCreateTag() => _dialogService.ShowAddTagDialog(Commit.Id);

        private void OnRevert()
        {
            try
            {
                _teamService.Revert(Commit);
                ShowInfo($"Commit {Commit} reverted successfully.");
                // This call is not awaited, so the menu action returns before the reload ends.
                _documentManager.ReloadAllTrackedDocumentsAsync(false);
            }
            catch (VersionControlException exception)
            {
                // Only VersionControlException is caught here; any other exception goes to the
                // command's ThrownExceptions.
                _messageService.ShowError(exception);
            }
        }

        private void ShowError(string message) => _messageService.ShowError(message);

        private void ShowInfo(string message) => _messageService.ShowInfo(message);

        private void ShowWarning(string message) => _messageService.ShowWarning(message);
    }
}
