/*
 * A tree node for one Git tag. Its context menu is rebuilt from the current list of remotes each
 * time RefreshMenu is called. Menu items route to commands that branch from the tag, copy its
 * name, delete it locally or on remotes, or push it to remotes, all through the team service's tag
 * operations. The delete actions ask for a Yes or No first. Each async handler catches
 * VersionControlException and shows it with ShowError.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System.Linq;
    using System.Reactive.Linq;
    using System.Windows;
    using Common.Exceptions;
    using EnsureThat;
    using Extensions;
    using Infragistics.Controls.Menus;
    using Interfaces;
    using Evmeto.RunbookStudio.Models.Team;
    using Evmeto.RunbookStudio.Services;
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using Evmeto.RunbookStudio.VersionControl;
    using ReactiveUI;
    using ReactiveUI.Wpf;

    public sealed class GitTagViewModel : TreeNodeViewModel, IGitObjectViewModel
    {
        #region Fields

        private readonly IDialogService _dialogService;
        private readonly ITeamService _teamService;
        private readonly GitTag _tag;

        #endregion Fields

        #region Constructors

        public GitTagViewModel(
            GitTag tag,
            IDialogService dialogService,
            IMessageService messageService,
            ITeamService teamService)
            : base(tag?.FriendlyName, messageService)
        {
            _tag = Ensure.Any.IsNotNull(tag, nameof(tag));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

            Branch = ReactiveCommand.Create(OnBranch);
            // This copies Name, the node's display label, not CanonicalName.
            CopyToClipboard = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(Name));
            DeleteFromAllRemotes = ReactiveCommand.CreateFromTask(OnDeleteFromAllRemotes);
            // RefreshMenu passes a GitRemote with each per-remote menu item, and that remote
            // becomes the command's parameter here.
            DeleteFromRemote = ReactiveCommand.CreateFromTask<GitRemote>(OnDeleteFromRemote);
            DeleteLocal = ReactiveCommand.CreateFromTask(OnDeleteLocally);
            PushToAllRemotes = ReactiveCommand.CreateFromTask(OnPushToAllRemotes);
            PushToRemote = ReactiveCommand.CreateFromTask<GitRemote>(OnPushToRemote);
        }

        #endregion Constructors

        #region Properties

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Branch { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CopyToClipboard { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeleteFromAllRemotes { get; }

        public ReactiveCommand<GitRemote, System.Reactive.Unit> DeleteFromRemote { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeleteLocal { get; }

        /// <summary>
        /// Gets a value indicating whether the tag is annotated.
        /// </summary>
        public bool IsAnnotated => _tag.IsAnnotated;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PushToAllRemotes { get; }

        public ReactiveCommand<GitRemote, System.Reactive.Unit> PushToRemote { get; }

        #endregion Properties

        #region Public members

        public string CanonicalName => _tag.CanonicalName;

        /// <summary>
        /// This only opens the dialog. Creating the branch is left to whatever that dialog does.
        /// </summary>
        public void OnBranch()
        {
            _dialogService.ShowAddBranchFromTagDialog(_tag);
        }

        public void RefreshMenu(XamContextMenu contextMenu)
        {
            // The menu is cleared first, so calling this again does not stack duplicate entries.
            contextMenu.Clear();

            // Taking one snapshot list means the count checks and both loops below work on the
            // same remotes.
            var remotes = _teamService.Remotes.ListItems().ToList();
            // With 0 remotes, no push or remote-delete entries appear: only create-branch,
            // delete-locally and copy. With 1 remote, direct entries are added. With 3 remotes,
            // there are submenus of three entries plus an "all remotes" entry.
            int count = remotes.Count;

            // If there is only one remote then add a single shortcut menu entry to push the tag to it
            if (count == 1)
            {
                GitRemote firstRemote = remotes.First();

                contextMenu.AddMenuItem(
                    $"Push {Name} to {firstRemote.Name}",
                    PushToRemote,
                    firstRemote);
            }
            else if (count > 1)
            {
                XamMenuItem parent = contextMenu.AddMenuItem("Push tag to remote");

                // If there are multiple remotes then add a sub-menu for each
                foreach (GitRemote remote in remotes)
                {
                    parent.AddMenuItem($"Push {Name} to {remote.Name}", PushToRemote, remote);
                }

                // Add ability to push to all remotes
                parent.AddMenuItem($"Push {Name} to all remotes", PushToAllRemotes);
            }

            contextMenu.AddSeparator().AddMenuItem(
                "Create branch here",
                Branch);

            // Add delete local option
            contextMenu.AddSeparator().AddMenuItem(
                $"Delete {Name} locally",
                DeleteLocal);

            // If there is only one remote then add a single shortcut menu entry to delete the tag from it
            if (count == 1)
            {
                GitRemote firstRemote = remotes.First();

                contextMenu.AddMenuItem(
                    $"Delete {Name} from {firstRemote.Name}",
                    DeleteFromRemote,
                    firstRemote);
            }

            // This repeats the count split used for pushing, this time for deleting from remotes.
            if (count > 1)
            {
                var parent = contextMenu.AddMenuItem("Delete tag from remote");

                // If there are multiple remotes then add a sub-menu for each
                foreach (GitRemote remote in remotes)
                {
                    parent.AddMenuItem(
                        $"Delete {Name} from {remote.Name}",
                        DeleteFromRemote,
                        remote);
                }

                // Add ability to delete from all remotes
                parent.AddMenuItem($"Delete {Name} from all remotes", DeleteFromAllRemotes);
            }

            contextMenu.AddSeparator().AddMenuItem(
                "Copy tag name to clipboard",
                CopyToClipboard);
        }

        public override string ToString()
        {
            // ToString gives the full canonical reference, whereas menu labels use Name.
            return CanonicalName;
        }

        #endregion Public members

        #region Event handlers

        private async System.Threading.Tasks.Task OnDeleteFromAllRemotes()
        {
            string message = $"Do you really want to remove the tag {Name} from all remotes?";
            // This prompt is shown outside the try, so only the delete call and the status update
            // are covered by the catch.
            var choice = ShowYesOrNo(message);
            if (choice == MessageBoxResult.No)
            {
                return;
            }

            try
            {
                await _teamService.Tags.DeleteFromAllRemotesAsync(_tag);
                ShowStatusMessage($"Removed {Name} from all remotes");
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        private async System.Threading.Tasks.Task OnDeleteFromRemote(GitRemote remote)
        {
            try
            {
                // The remote is inserted using its ToString text.
                string message = $"Do you really want to remove the tag {Name} from {remote}?";
                var choice = ShowYesOrNo(message);
                if (choice == MessageBoxResult.No)
                {
                    return;
                }

                await _teamService.Tags.DeleteFromRemoteAsync(remote, _tag);
                ShowStatusMessage($"Removed {Name} from {remote}");
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        private async System.Threading.Tasks.Task OnDeleteLocally()
        {
            try
            {
                // Deleting happens in two steps. If the local delete throws, the remote prompt
                // never appears. If the user answers No at the second prompt, the tag remains on
                // the remotes.
                string deleteFromLocal = $"Do you really want to remove the tag {Name} locally?";
                var deleteLocalChoice = ShowYesOrNo(deleteFromLocal);
                if (deleteLocalChoice == MessageBoxResult.No)
                {
                    return;
                }

                _teamService.Tags.Delete(_tag);
                ShowStatusMessage($"Removed tag {Name} locally");

                string deleteFromRemotes = $"Would you like to remove the tag {Name} from your remotes?";
                var deleteRemoteChoice = ShowYesOrNo(deleteFromRemotes);
                if (deleteRemoteChoice == MessageBoxResult.No)
                {
                    return;
                }

                await _teamService.Tags.DeleteFromAllRemotesAsync(_tag);
                ShowStatusMessage($"Removed tag {Name} from all remotes.");
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        private async System.Threading.Tasks.Task OnPushToAllRemotes()
        {
            try
            {
                // Remotes are pushed one at a time, each awaited. A VersionControlException stops
                // the loop, so later remotes are not pushed. With no remotes, nothing happens and
                // no message is shown.
                var remotes = _teamService.Remotes.ListItems();
                foreach (GitRemote remote in remotes)
                {
                    await _teamService.Tags.PushToRemoteAsync(remote, _tag);
                    ShowStatusMessage($"Pushed {Name} to all remotes");
                }
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        private async System.Threading.Tasks.Task OnPushToRemote(GitRemote remote)
        {
            try
            {
                // A failed push leaves the status message unchanged and shows the exception
                // instead.
                await _teamService.Tags.PushToRemoteAsync(remote, _tag);
                ShowStatusMessage($"Pushed {Name} to {remote}");
            }
            catch (VersionControlException ex)
            {
                ShowError(ex);
            }
        }

        #endregion Event handlers
    }
}
