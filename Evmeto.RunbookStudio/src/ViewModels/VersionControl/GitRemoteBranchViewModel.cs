/*
 * View model for a remote-tracking branch node in the version-control tree. It turns user actions
 * into calls on the team service and the dialog service, and reports the outcome through the base
 * class's status, warning and error messages. The constructor checks its dependencies and builds
 * one ReactiveCommand per action. UpdateContextMenu then binds those commands to menu items,
 * reading the current Head and its divergence from this branch on every call. Most handlers catch
 * VersionControlException and show it themselves, and a successful operation posts a status
 * message.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Infragistics.Windows.DataPresenter;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class GitRemoteBranchViewModel : TreeNodeViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly GitBranch _gitBranch;
        private readonly ITeamService _teamService;

        /// <summary>
        /// The base call reads branch with the null-conditional, so a null branch reaches the
        /// Ensure check below instead of throwing while the base arguments are built.
        /// </summary>
        public GitRemoteBranchViewModel(GitBranch branch, IDialogService dialogService, IMessageService messageService, ITeamService teamService)
            : base(branch?.FriendlyName, messageService)
        {
            _gitBranch = Ensure.Any.IsNotNull(branch, nameof(branch));

            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

            Branch = ReactiveCommand.Create(OnBranch);
            // Subscribing to ThrownExceptions sends any exception the handler lets escape to
            // ShowError, instead of letting it reach ReactiveUI's default exception handler.
            Branch.ThrownExceptions.Subscribe(ShowError);

            Checkout = ReactiveCommand.Create(OnCheckout);
            Checkout.ThrownExceptions.Subscribe(ShowError);

            // These lambdas capture the constructor parameter branch, which is the same object
            // stored in _gitBranch.
            CopyCommitIdToClipboard = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(branch.Tip));
            CopyNameToClipboard = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(branch.FriendlyName));
            CreateAnnotatedTag = ReactiveCommand.Create(OnCreateAnnotatedTag);
            CreateTag = ReactiveCommand.Create(OnCreateTag);
            // The command is built from a task so that the delete handler can await work that runs
            // off the UI thread.
            Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);
            Merge = ReactiveCommand.Create(OnMerge);
            Revert = ReactiveCommand.Create(OnRevert);
            Revert.ThrownExceptions.Subscribe(ShowError);
        }

        public ReactiveCommand<Unit, Unit> Branch { get; }
        public ReactiveCommand<Unit, Unit> Checkout { get; }
        public ReactiveCommand<Unit, Unit> CopyCommitIdToClipboard { get; }
        public ReactiveCommand<Unit, Unit> CopyNameToClipboard { get; }
        public ReactiveCommand<Unit, Unit> CreateAnnotatedTag { get; }
        public ReactiveCommand<Unit, Unit> CreateTag { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }
        public ReactiveCommand<Unit, Unit> Merge { get; }
        public ReactiveCommand<Unit, Unit> Revert { get; }

        public string TrackedBranchFriendlyName => _gitBranch.TrackedBranchFriendlyName;

        public string CanonicalName => _gitBranch.CanonicalName;


        /// <summary>
        /// Rebuilds the menu on every call, so clearing it first keeps items from piling up across
        /// calls. The merge item appears only when CalculateDivergence reports that this branch is
        /// ahead of the current Head. For example, AheadBy 3 adds "Merge X into Y" followed by a
        /// separator, and AheadBy 0 leaves the menu starting with Checkout.
        /// </summary>
        public void UpdateContextMenu(XamContextMenu contextMenu)
        {
            Ensure.Any.IsNotNull(contextMenu, nameof(contextMenu));

            contextMenu.Items.Clear();
            contextMenu.AddSeparator();

            var currentLocalBranch = _teamService.Branches.Head;
            // The divergence is worked out fresh against the Head read just above, so the merge
            // offer reflects whatever branch is checked out at the time of the call.
            var divergence = _teamService.Branches.CalculateDivergence(_gitBranch, currentLocalBranch);
            if (divergence.AheadBy > 0)
            { 
                contextMenu.AddMenuItem($"Merge {Name} into {currentLocalBranch}", Merge);
                contextMenu.AddSeparator();
            }

            contextMenu.AddMenuItem($"Checkout {Name}", Checkout);
            contextMenu.AddMenuItem("Create branch here", Branch);

            contextMenu.AddSeparator();

            contextMenu.AddMenuItem($"Delete {Name}", Delete);
            contextMenu.AddMenuItem("Revert", Revert);

            contextMenu.AddSeparator();

            contextMenu.AddMenuItem("Copy branch name to clipboard", CopyNameToClipboard);
            contextMenu.AddMenuItem("Copy commit ID to clipboard", CopyCommitIdToClipboard);

            contextMenu.AddSeparator();

            contextMenu.AddMenuItem("Create tag here", CreateTag);
            contextMenu.AddMenuItem("Create annotated tag here", CreateAnnotatedTag);
        }

        private void OnBranch()
        {
            _dialogService.ShowAddBranchDialog(_gitBranch);
        }

        private void OnCreateAnnotatedTag()
        {
            // The dialog targets the branch tip commit. An empty result means nothing was created,
            // so no status message is posted.
            var tag = _dialogService.ShowAddAnnotatedTagDialog(_gitBranch.Tip);
            if (tag.HasValue)
            {
                ShowStatusMessage($"Added tag '{tag}'");
            }
        }

        private void OnCreateTag()
        {
            var tag = _dialogService.ShowAddTagDialog(_gitBranch.Tip);
            if (tag.HasValue)
            {
                ShowStatusMessage($"Created tag '{tag}'");
            }
        }

        /// <summary>
        /// A VersionControlException is shown here. Any other exception leaves the handler and goes
        /// to the ThrownExceptions subscription in the constructor.
        /// </summary>
        private void OnCheckout()
        {
            try
            {
                _teamService.Branches.Checkout(_gitBranch);
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        private async Task OnDeleteAsync()
        {
            // The handler returns early only on No. Every other result goes on to the delete.
            var answer = ShowYesOrNo($"Are you sure you want to delete the branch '{Name}'?");
            if (answer == MessageBoxResult.No)
            {
                return;
            }

            try
            {
                // Task.Run keeps the delete off the UI thread. The success message is posted only
                // after the awaited delete finishes without throwing.
                await Task.Run(() => _teamService.Branches.Delete(_gitBranch));
                ShowStatusMessage($"Deleted branch {Name} successfully.");
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        private void OnMerge()
        {
            try
            {
                // Head is read before the merge, so the conflict warning names the branch that was
                // current when the merge started.
                var currentLocalBranch = _teamService.Branches.Head;
                var mergeStatus = _teamService.Merge(_gitBranch);
                // Only Conflicts produces the warning. Every other merge status is reported as a
                // success.
                if (mergeStatus == GitMergeStatus.Conflicts)
                {
                    ShowWarning($"There were conflicts merging {Name} into {currentLocalBranch} that must be resolved manually.");
                }
                else
                {
                    ShowStatusMessage($"Merged {Name} int HEAD successfully");
                }
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        private void OnRevert()
        {
            // The tip commit id is resolved to a commit first. An id with no matching commit shows
            // an error and skips the revert. An exception thrown by Revert goes to the
            // ThrownExceptions subscription.
            var commit = _teamService.GetCommit(_gitBranch.Tip);
            if (commit.HasValue)
            {
                _teamService.Revert(commit.Value);
                ShowStatusMessage($"Reverted {Name} successfully.");
            }
            else
            {
                ShowError($"Failed to find commit for branch {Name}");
            }

        }
    }
}
