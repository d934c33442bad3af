/*
 * A tree node for a single Git stash that exposes Pop, Apply and Drop commands. Pop and Apply are
 * enabled only while the team service reports zero staged changes. After either one succeeds,
 * every tracked document is reloaded and a status message is shown. Drop asks for a Yes or No
 * first. Each handler catches RunbookStudioException and reports it with ShowError; any other
 * exception type is not caught here.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Windows;
    using EnsureThat;
    using Evmeto.RunbookStudio.Common.Exceptions;
    using Evmeto.RunbookStudio.Models.Team;
    using Evmeto.RunbookStudio.Services;
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using Evmeto.RunbookStudio.VersionControl;
    using ReactiveUI;
    using ReactiveUI.Wpf;

    public sealed class GitStashViewModel : TreeNodeViewModel, IGitObjectViewModel
    {
        #region Fields

        private readonly IDocumentManager _documentManager;
        private readonly ITeamService _teamService;
        private readonly IDisposable _cleanUp;
        private readonly GitStash _stash;

        #endregion Fields

        #region Constructors

        public GitStashViewModel(
            GitStash stash,
            IDocumentManager documentManager,
            Interfaces.IMessageService messageService,
            ITeamService teamService)
            : base(stash?.FriendlyName, messageService)
        {
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _stash = Ensure.Any.IsNotNull(stash, nameof(stash));

            // This stays true only while StagedCount is 0. For example, with 2 staged files Pop
            // and Apply are disabled until the changes are unstaged or committed.
            var canExecute = _teamService.Changes
                .WhenAnyValue(x => x.StagedCount)
                .Select(x => x == 0);

            Pop = ReactiveCommand.CreateFromTask(OnPopStash, canExecute);
            Apply = ReactiveCommand.CreateFromTask(OnApplyStash, canExecute);
            // Drop has no canExecute observable, so it is available whatever the staged count is.
            Drop = ReactiveCommand.Create(OnDropStash);

            // Disposing these commands ends their subscriptions to the staged-count observable.
            _cleanUp = new CompositeDisposable(
                Pop,
                Apply);
        }

        #endregion Constructors

        #region Properties

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Apply { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Drop { get; }

        public string Message => _stash.Message;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Pop { get; }

        #endregion Properties

        #region Public members

        public string CanonicalName => _stash.CanonicalName;

        #endregion Public members

        #region Protected members

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        #endregion Protected members

        #region Event handlers

        private async System.Threading.Tasks.Task OnApplyStash()
        {
            try
            {
                // The apply call is synchronous. The document reload runs only after it returns,
                // and the status message appears only after the reload finishes. A
                // RunbookStudioException from either step is shown as the failure message.
                _teamService.Stashes.Apply(_stash);
                await _documentManager.ReloadAllTrackedDocumentsAsync(false);
                ShowStatusMessage($"Applied stash {_stash.CanonicalName}");
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to apply stash {_stash.CanonicalName}. {ex.Message}");
            }
        }

        private void OnDropStash()
        {
            string message = $"Are you sure you want to remove the stash with message '{_stash.Message}'?";
            // Only an explicit No cancels; any other result goes on to drop the stash.
            var choice = ShowYesOrNo(message);
            if (choice == MessageBoxResult.No)
            {
                return;
            }

            try
            {
                _teamService.Stashes.Drop(_stash);
                // A successful drop shows a status message and reloads no documents, unlike Apply
                // and Pop.
                ShowStatusMessage($"Droppped stash {_stash.CanonicalName}");
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to drop stash {_stash.CanonicalName}. {ex.Message}");
            }
        }

        private async System.Threading.Tasks.Task OnPopStash()
        {
            try
            {
                // Pop has the same flow as Apply. In Git, a pop also removes the stash once it has
                // been applied.
                _teamService.Stashes.Pop(_stash);
                await _documentManager.ReloadAllTrackedDocumentsAsync(false);
                ShowStatusMessage($"Popped stash {_stash.CanonicalName}");
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to pop stash {_stash.CanonicalName}. {ex.Message}");
            }
        }

        #endregion Event handlers
    }
}
