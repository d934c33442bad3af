/*
 * Wraps one changed file from the repository status list as a selectable row with commands to
 * discard its changes, show it in its folder, copy its path, delete it and open it. The absolute
 * path is built once from the active repository path and the entry's relative path, and every
 * command acts on that path. Whether a command is enabled is based on values read once at
 * construction, except that discard also follows whether a head branch exists. Failures from the
 * discard, show-in-folder, delete and open commands are passed to ShowError.
 */
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class FileChangeViewModel : ViewModelBase, IFileChangeViewModel
    {
        private readonly ObservableAsPropertyHelper<GitBranch> _head;
        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;
        private readonly IFileService _fileService;
        private readonly ITeamService _teamService;
        private readonly FileStatusEntry _statusEntry;
        private bool _isSelected;

        public FileChangeViewModel(FileStatusEntry statusEntry, IDialogService dialogService, 
            IDocumentManager documentManager, IFileService fileService, 
            IMessageService messageService, ITeamService teamService) 
            : base(messageService)
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _documentManager = EnsureArg.IsNotNull(documentManager, nameof(documentManager));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _statusEntry = Ensure.Any.IsNotNull(statusEntry, nameof(statusEntry));
            _fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));

            // New rows start selected, so a newly listed change counts toward the parent's
            // selected count and is staged on commit unless the user clears it.
            IsSelected = true;

            // Head follows the team service's current branch through the property chain, so branch
            // switches re-evaluate the discard command's enablement.
            _head = this.WhenAnyValue(x => x._teamService.Branches.Head)
                .ToProperty(this, x => x.Head);

            // Computed once, so this path does not follow a later change of the active repository.
            FullPath = _teamService.ActiveRepository.Path.CombinePaths(statusEntry.Path);

            CopyPathToClipboard = ReactiveCommand.Create(OnCopyPathToClipboard);

            var hasBranchObservable = this.WhenAnyValue(x => x.Head)
                .SelectNotNull();

            // Observable.Return emits one constant, so whether the file is tracked is fixed at
            // construction. CombineLatest re-emits on each branch-flag change, and an untracked
            // file keeps discard disabled regardless of the branch.
            IObservable<bool> canDiscard =
                Observable.Return(statusEntry.IsTracked())
                    .CombineLatest(hasBranchObservable, (x, y) => x && y);

            DiscardChanges = ReactiveCommand.CreateFromTask(OnDiscardChanges, canDiscard);
            // Observing ThrownExceptions stops ReactiveUI from sending command failures to its
            // default exception handler; they are shown to the user instead.
            DiscardChanges.ThrownExceptions.Subscribe(e =>
            {
                ShowError(e.Message);
                return;
            });

            // File existence is sampled once, so these three commands keep their enabled state if
            // the file appears or disappears afterwards.
            IObservable<bool> existsObservable = Observable.Return(statusEntry.FileExists());

            ShowInFolder = ReactiveCommand.Create(OnShowInFolder, existsObservable);
            ShowInFolder.ThrownExceptions.Subscribe(e =>
            {
                ShowError(e.Message);
                return;
            });

            Delete = ReactiveCommand.Create(DoDelete, existsObservable);
            Delete.ThrownExceptions.Subscribe(e =>
            {
                ShowError(e.Message);
                return;
            });

            Open = ReactiveCommand.CreateFromTask(OnOpen, existsObservable);
            Open.ThrownExceptions.Subscribe(e =>
            {
                ShowError(e.Message);
                return;
            });
        }

        public GitBranch Head => _head.Value;

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public string FullPath { get; }

        public string RelativePath => _statusEntry.Path;

        public GitFileStatus Status => _statusEntry.Status;

        public ReactiveCommand<Unit, Unit> DiscardChanges { get; }

        public ReactiveCommand<Unit, Unit> ShowInFolder { get; }

        public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public ReactiveCommand<Unit, Unit> Open { get; }

        /// <summary>
        /// Releases the Head property subscription created in the constructor.
        /// </summary>
        public void Dispose()
        {
            _head?.Dispose();
        }

        /// <summary>
        /// Only an explicit No cancels; any other dialog result proceeds to delete the file at
        /// FullPath.
        /// </summary>
        private void DoDelete()
        {
            var message = $"Do you really want to delete {RelativePath}?";

            if (_dialogService.ShowYesOrNo(message) == MessageBoxResult.No)
            {
                return;
            }

            _fileService.DeleteFile(FullPath);
        }

        private void OnCopyPathToClipboard()
        {
            _fileService.CopyTextToClipboard(FullPath);
        }
        
        /// <summary>
        /// Opens the changed file through the document manager as a runbook.
        /// </summary>
        private async Task OnOpen()
        {
            await _documentManager.OpenRunbookAsync(FullPath);
        }

        /// <summary>
        /// Discards first, then reloads the document, so an open editor shows the restored content.
        /// A VersionControlException is shown here through the dialog service; any other exception
        /// reaches the command's ThrownExceptions handler.
        /// </summary>
        private async Task OnDiscardChanges()
        {
            try
            {
                var message = $"This will discard changes to '{RelativePath}'. Do you want to continue?";

                if (_dialogService.ShowYesOrNo(message) == MessageBoxResult.No)
                {
                    return;
                }

                _teamService.Changes.DiscardChanges(FullPath);
                await _documentManager.ReloadDocumentAsync(FullPath, true);
            }
            catch (VersionControlException e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Opens the containing directory rather than the file; Path.GetDirectoryName returns null
        /// for a root path.
        /// </summary>
        private void OnShowInFolder()
        {
            var directoryName = Path.GetDirectoryName(FullPath);
            _fileService.OpenFolderLocation(directoryName);
        }
    }
}
