/*
 * Presents one git branch as a node in the version-control tree, exposing reactive commands for
 * branch operations and a context menu built from them. The constructor validates its dependencies
 * and creates all commands once, gating some on whether the branch was head or tracking when the
 * instance was built. UpdateContextMenu rebuilds the menu from those same commands on each call,
 * varying the items by head status, remote name and divergence from the head branch. Handlers get
 * confirmation or input through dialogs, delegate git work to the team service, and report results
 * as status, warning or error messages, reloading tracked documents after discards and after
 * successful merges and pulls.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

using EnsureThat;
using DynamicData.Kernel;

using Infragistics.Controls.Menus;

using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels.Automation;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    /// <summary>
    /// Branch in the version control tree
    /// </summary>
    public sealed class GitBranchViewModel : TreeNodeViewModel, IGitBranchViewModel, IGitObjectViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IDocumentManager _documentManager;
        private readonly GitBranch _gitBranch;
        private readonly ITeamService _teamService;
        
        /// <summary>
        /// The base call uses branch?.FriendlyName so a null branch reaches the Ensure check below
        /// and throws its argument error instead of failing inside the base constructor.
        /// </summary>
        public GitBranchViewModel(GitBranch branch, IDialogService dialogService, IDocumentManager documentManager, IMessageService messageService, ITeamService teamService)
            : base(branch?.FriendlyName, messageService)
        {
            _gitBranch = Ensure.Any.IsNotNull(branch, nameof(branch));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

            // Observable.Return yields the head flag as it was at construction, so the enablement
            // of commands gated on it never changes for this instance even if another branch is
            // later checked out.
            var isHead = Observable.Return(branch.IsHead);
            var isNotHead = isHead.SelectInverse();

            Branch = ReactiveCommand.Create(OnBranch);
            // Checkout, Delete, Merge and Rename are enabled only for a non-head branch, while
            // HardReset below is enabled only for the head branch.
            Checkout = ReactiveCommand.Create(OnCheckout, isNotHead);
            // The lambdas capture the constructor parameters, so copies use the Tip and
            // FriendlyName of the same GitBranch object held in _gitBranch.
            CopyCommitIdToClipboard = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(branch.Tip));
            CopyNameToClipboard = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(branch.FriendlyName));
            CreateAnnotatedTag = ReactiveCommand.Create(OnCreateAnnotatedTag);
            CreateTag = ReactiveCommand.Create(OnCreateTag);
            Delete = ReactiveCommand.Create(OnDelete, isNotHead);
            HardReset = ReactiveCommand.Create(OnHardReset, isHead);
            Merge = ReactiveCommand.CreateFromTask(OnMerge, isNotHead);
            Rename = ReactiveCommand.Create(OnRename, isNotHead);
            Revert = ReactiveCommand.Create(OnRevert);

            Discard = ReactiveCommand.CreateFromTask(OnDiscard);
            // Discard is the only command whose exceptions are routed to ShowError this way;
            // OnDiscard has no try/catch of its own, unlike the other handlers.
            Discard.ThrownExceptions.Subscribe(ShowError);

            Push = ReactiveCommand.CreateFromTask(OnPushAsync);
            // Pull can execute only if the branch was tracking an upstream when this view model
            // was created.
            Pull = ReactiveCommand.CreateFromTask(OnPullAsync, Observable.Return(_gitBranch.IsTracking));
            SetUpstream = ReactiveCommand.Create(OnSetUpstream);
        }

        /// <summary>
        /// Gets the number of commits ahead of the upstream branch that the current branch is at.
        /// </summary>
        public int? AheadBy => _gitBranch.AheadBy;

        /// <summary>
        /// Gets the number of commits behind the upstream branch that the current branch is at.
        /// </summary>
        public int? BehindBy => _gitBranch.BehindBy;

        public ReactiveCommand<Unit, Unit> Branch { get; }
        public ReactiveCommand<Unit, Unit> Checkout { get; }
        public ReactiveCommand<Unit, Unit> CopyCommitIdToClipboard { get; }
        public ReactiveCommand<Unit, Unit> CopyNameToClipboard { get; }
        public ReactiveCommand<Unit, Unit> CreateAnnotatedTag { get; }
        public ReactiveCommand<Unit, Unit> CreateTag { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }
        public ReactiveCommand<Unit, Unit> Discard { get; }

        /// <summary>
        /// Gets a value indicating whether this branch is the head of the repository.
        /// </summary>
        public bool IsHead => _gitBranch.IsHead;

        public ReactiveCommand<Unit, Unit> Rename { get; }
        public ReactiveCommand<Unit, Unit> SetUpstream { get; }

        public ReactiveCommand<Unit, Unit> HardReset { get; }
        public ReactiveCommand<Unit, Unit> Merge { get; }
        public ReactiveCommand<Unit, Unit> Push { get; }
        public ReactiveCommand<Unit, Unit> Pull { get; }
        public ReactiveCommand<Unit, Unit> Revert { get; }

        public string TrackedBranchFriendlyName => _gitBranch.TrackedBranchFriendlyName;

        public string CanonicalName => _gitBranch.CanonicalName;

        public void UpdateContextMenu(XamContextMenu contextMenu)
        {
            Ensure.Any.IsNotNull(contextMenu, nameof(contextMenu));

            // Clearing first lets the same menu instance be rebuilt on every call without
            // duplicating items.
            contextMenu.Items.Clear();

            // Both arms add Push for every branch and Pull only when this is the head branch; they
            // differ only in label wording around RemoteName.
            if (_gitBranch.RemoteName.IsNullOrEmpty())
            {
                contextMenu.AddMenuItem("Push " + _gitBranch.RemoteName, Push);

                if (IsHead)
                {
                    contextMenu.AddMenuItem("Pull " + _gitBranch.RemoteName, Pull);
                }
            }
            else
            {
                contextMenu.AddMenuItem("Push to " + _gitBranch.RemoteName, Push);

                if (IsHead)
                {
                    contextMenu.AddMenuItem("Pull from " + _gitBranch.RemoteName, Pull);
                }
            }

            contextMenu.AddMenuItem("Set upstream", SetUpstream);

            // everything past this point has restrictions or nuance around this having to be the head branch
            if (IsHead)
            {
                contextMenu.AddSeparator();
                contextMenu.AddMenuItem("Create branch here", Branch);
                contextMenu.AddMenuItem("Discard changes", Discard);
                contextMenu.AddMenuItem("Hard reset", HardReset);
                contextMenu.AddMenuItem("Revert", Revert);
            }
            else
            {
                contextMenu.AddSeparator();

                // Divergence is computed on every menu build, so the Merge item reflects the
                // repository state when the menu opens.
                var head = _teamService.Branches.Head;
                var divergence = _teamService.Branches.CalculateDivergence(_gitBranch, head);
                // The Merge item and its trailing separator appear only when the divergence
                // reports AheadBy of at least one; for example, AheadBy 0 leaves the menu going
                // straight to Checkout.
                if (divergence.AheadBy > 0)
                {
                    string mergeTitle = $"Merge {Name} into {head}";
                    contextMenu.AddMenuItem(mergeTitle, Merge);
                    contextMenu.AddSeparator();
                }

                contextMenu.AddMenuItem("Checkout " + Name, Checkout);
                contextMenu.AddMenuItem("Create branch here", Branch);
                contextMenu.AddSeparator();

                contextMenu.AddMenuItem("Rename " + Name, Rename);
                contextMenu.AddMenuItem("Delete " + Name, Delete);
                contextMenu.AddMenuItem("Revert", Revert);
            }

            // The copy and tag items follow for every branch, head or not.
            contextMenu.AddSeparator();

            contextMenu.AddMenuItem("Copy branch name to clipboard", CopyNameToClipboard);
            contextMenu.AddMenuItem("Copy commit ID to clipboard", CopyCommitIdToClipboard);
            contextMenu.AddSeparator();

            contextMenu.AddMenuItem("Create tag here", CreateTag);
            contextMenu.AddMenuItem("Create annotated tag here", CreateAnnotatedTag);
        }

        /// <summary>
        /// Branch creation is handed entirely to the dialog; no status message is shown here.
        /// </summary>
        private void OnBranch()
        {
            _dialogService.ShowAddBranchDialog(_gitBranch);
        }

        private void OnCreateAnnotatedTag()
        {
            // The dialog is seeded with the branch tip, and a status message is shown only when it
            // returns a tag, so cancelling is silent.
            var gitTag = _dialogService.ShowAddAnnotatedTagDialog(_gitBranch.Tip);
            if (gitTag.HasValue)
            {
                ShowStatusMessage($"Added tag '{gitTag}'");
            }
        }

        private void OnCreateTag()
        {
            var gitTag = _dialogService.ShowAddTagDialog(_gitBranch.Tip);

            if (gitTag.HasValue)
            {
                ShowStatusMessage($"Created tag '{gitTag}'");
            }
        }

        /// <summary>
        /// Unlike the other handlers, this catches any exception type, so every checkout failure is
        /// shown rather than escaping the command.
        /// </summary>
        private void OnCheckout()
        {
            try
            {
                _teamService.Branches.Checkout(_gitBranch);
            }
            catch (Exception exception)
            {
                ShowError(exception);
            }
        }

        private void OnDelete()
        {
            string question = "Are you sure you want to delete the branch '" + Name + "'?";
            // Only a No answer cancels; any other MessageBoxResult proceeds with the deletion.
            if (ShowYesOrNo(question) == MessageBoxResult.No)
            {
                return;
            }

            try
            {
                // Only VersionControlException is caught, so other failures propagate out of the
                // command.
                _teamService.Branches.Delete(_gitBranch);
                ShowStatusMessage("Deleted branch " + Name + " successfully.");
            }
            catch (VersionControlException exception)
            {
                ShowError(exception);
            }
        }

        private void OnRename()
        {
            // The status message uses Name, which is read after the dialog returns.
            var result = _dialogService.ShowRenameBranchDialog(_gitBranch);
            if (result.HasValue)
            {
                ShowStatusMessage($"Renamed {Name} to {result.Value}");
            }
        }

        private async Task OnDiscard()
        {
            string question = "Are you sure you want to discard all changes?";
            if (ShowYesOrNo(question) == MessageBoxResult.No)
            {
                return;
            }

            // All working-tree changes are discarded through the team service before the documents
            // are reloaded, so the reload sees the discarded state.
            _teamService.Changes.DiscardAllChanges();

            // reloading the docs will refresh their staged/unstaged status
            await _documentManager.ReloadAllTrackedDocumentsAsync(false);
        }

        private void OnHardReset()
        {
            string question = "Are you sure you want to discard all current file changes?";
            if (ShowYesOrNo(question) == MessageBoxResult.No)
            {
                return;
            }

            try
            {
                // Hard reset acts on the repository's current head, which is why this command is
                // enabled only when this branch is head.
                _teamService.Reset(ResetMode.Hard);
                ShowStatusMessage($"Hard reset successful");
            }
            catch (VersionControlException exception)
            {
                ShowError(exception);
            }
        }

        private async Task OnMerge()
        {
            try
            {
                // Head is read before merging so the conflict warning can name the branch being
                // merged into.
                var head = _teamService.Branches.Head;
                // The merge targets the repository head; statuses not listed in this switch
                // produce no message.
                switch (_teamService.Merge(_gitBranch))
                {
                    case GitMergeStatus.Conflicts:
                        {
                            ShowWarning($"There were conflicts merging {Name} into {head} that must be resolved manually.");
                            // After conflicts the merge-conflicts pane is activated so the user
                            // can resolve them; documents are not reloaded in this case.
                            MessageService.ActivateMergeConflictsPane();
                            break;
                        }

                    case GitMergeStatus.UpToDate:
                        {
                            ShowStatusMessage("Already up to date.");
                            break;
                        }

                    case GitMergeStatus.FastForward:
                    case GitMergeStatus.NonFastForward:
                        {
                            ShowStatusMessage("Merged successfully");

                            // reloading the docs will refresh their staged/unstaged status
                            await _documentManager.ReloadAllTrackedDocumentsAsync(false);
                            break;
                        }
                }
            }
            catch (VersionControlException exception)
            {
                ShowError(exception);
            }
        }

        /// <summary>
        /// Pulls into the repository head with a no-fast-forward strategy, first ensuring an
        /// upstream exists.
        /// </summary>
        private async Task OnPullAsync()
        {
            try
            {
                var trackingBranch = _gitBranch;

                // validate that the tracking branch exists
                if (trackingBranch.TrackedBranchCanonicalName.IsNullOrEmpty()
                    || !_teamService.Branches.Lookup(trackingBranch.TrackedBranchCanonicalName).HasValue)
                {
                    // set upstream
                    trackingBranch = _dialogService.ShowSetUpstreamBranchDialog(_gitBranch).ValueOrDefault();
                    // A null result from ValueOrDefault means the dialog returned no value, and
                    // the method returns without pulling.
                    if (trackingBranch is null)
                    {
                        // user cancelled; don't pull
                        return;
                    }
                }

                // PullAsync receives only the merge strategy; the possibly replaced trackingBranch
                // is used just for the conflict warning text.
                var pullResult = await _teamService.PullAsync(MergeStrategy.NoFastForward);
                switch (pullResult.Status)
                {
                    case GitMergeStatus.Conflicts:
                        {
                            ShowWarning($"There were conflicts merging {trackingBranch.TrackedBranchFriendlyName} into {trackingBranch} that must be resolved manually.");
                            break;
                        }

                    case GitMergeStatus.UpToDate:
                        {
                            ShowStatusMessage("Already up to date.");
                            break;
                        }

                    case GitMergeStatus.FastForward:
                    case GitMergeStatus.NonFastForward:
                        {
                            ShowStatusMessage("Pulled successfully");

                            // reloading the docs will refresh their staged/unstaged status
                            await _documentManager.ReloadAllTrackedDocumentsAsync(false);
                            break;
                        }
                }
            }
            catch (VersionControlException exception)
            {
                ShowError(exception);
            }
        }

        /// <summary>
        /// Pushes this branch, or opens the force-push dialog when the local branch is behind its
        /// upstream.
        /// </summary>
        private async Task OnPushAsync()
        {
            try
            {
                // BehindBy is an int?, so a null count compares false here and takes the normal
                // push path; a count of 2 opens the force-push dialog and no push happens in this
                // method.
                if (BehindBy > 0)
                {
                    // we're behind commits on the remote; the push will bring the server out of sync with our DAG at this point
                    _dialogService.ShowForcePushDialog(_gitBranch);
                }
                else
                {
                    // check the local tracking branch
                    var trackedBranch = _gitBranch;
                    // The same upstream check as in OnPullAsync: an empty or unresolved tracked
                    // name prompts for an upstream before pushing.
                    if (trackedBranch.TrackedBranchCanonicalName.IsNullOrEmpty()
                        || !_teamService.Branches.Lookup(trackedBranch.TrackedBranchCanonicalName).HasValue)
                    {
                        // set upstream
                        trackedBranch = _dialogService.ShowSetUpstreamBranchDialog(_gitBranch).ValueOrDefault();
                        if (trackedBranch is null)
                        {
                            // user cancelled; don't push
                            return;
                        }
                    }

                    // The busy overlay is disposed when the using block ends, including when
                    // PushAsync throws, before the catch shows the error.
                    using (ShowBusyOverlay("Pushing " + Name + " to " + trackedBranch.RemoteName))
                    {
                        await _teamService.PushAsync(trackedBranch);
                        ShowStatusMessage("Pushed " + Name + " successfully.");
                    }
                }
            }
            catch (VersionControlException exception)
            {
                ShowError(exception);
            }
        }

        private void OnRevert()
        {
            // The commit is looked up from the branch tip; a missing commit is reported as an
            // error and nothing is reverted.
            var commit = _teamService.GetCommit(_gitBranch.Tip);
            if (!commit.HasValue)
            {
                ShowError("Failed to find commit for branch " + Name);
                return;
            }

            try
            {
                // Only VersionControlException from the revert is caught and shown; other
                // exceptions leave the command.
                _teamService.Revert(commit.Value);
                ShowStatusMessage("Reverted " + Name + " successfully.");
            }
            catch (VersionControlException exception)
            {
                ShowError(exception);
            }
        }

        private void OnSetUpstream()
        {
            // The dialog's result is ignored here; any outcome is left to the dialog service.
            _dialogService.ShowSetUpstreamBranchDialog(_gitBranch);
        }
    }
}
