/*
 * Represents one conflicted file in a merge and carries the commands for inspecting and resolving
 * it. The conflict's Ours and Theirs index entries may each be null when that side deleted the
 * file. That null pattern drives command enablement, the hint text, the context menu labels and
 * the resolve paths. Opening a side reads its blob text, deserializes it into a runbook and hands
 * a new runbook view model to the document manager. Resolving either removes the file, or writes
 * the chosen blob into the working tree, reloads it and stages the path.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Infragistics.Controls.Menus;
using ReactiveUI;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using static Evmeto.RunbookStudio.Common.Extensions.StringExtensions;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class MergeConflictViewModel : ViewModelBase, IMergeConflictViewModel
    {
        private readonly FileStatusEntry _statusEntry;
        /// <summary>
        /// Ours backs every "mine" command and Theirs every "theirs" command; the resolve methods
        /// treat a null side as a deletion on that branch.
        /// </summary>
        private readonly GitConflict _conflict;
        private readonly IDocumentManager _documentManager;
        private readonly IMessageService _messageService;
        private readonly IFileService _fileService;
        private readonly ITeamService _teamService;
        private readonly IRunbookSerializer _runbookSerializer;
        private readonly IViewModelFactory _viewModelFactory;

        private GitFileStatus _fileStatus;
        private bool _isResolved;

        public MergeConflictViewModel(
            FileStatusEntry statusEntry,
            GitConflict conflict,
            IDocumentManager documentManager,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService,
            IRunbookSerializer runbookSerializer,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            _statusEntry = statusEntry.EnsureArgIsNotNull(nameof(statusEntry));
            _conflict = conflict.EnsureArgIsNotNull(nameof(conflict));

            _documentManager = documentManager.EnsureArgIsNotNull(nameof(documentManager));
            _fileService = fileService.EnsureArgIsNotNull(nameof(fileService));
            _messageService = messageService.EnsureArgIsNotNull(nameof(messageService));
            _teamService = teamService.EnsureArgIsNotNull(nameof(teamService));
            _runbookSerializer = runbookSerializer.EnsureArgIsNotNull(nameof(runbookSerializer));
            _viewModelFactory = viewModelFactory.EnsureArgIsNotNull(nameof(viewModelFactory));

            // IsResolved starts false and WhenAnyValue emits the current value at once, so
            // FileStatus begins as Conflicted and becomes ModifiedInIndex when IsResolved is set
            // to true.
            this.WhenAnyValue(x => x.IsResolved)
                .Select(resolved => resolved? GitFileStatus.ModifiedInIndex : GitFileStatus.Conflicted)
                .BindTo(this, x => x.FileStatus);

            // The existence check runs once here and Observable.Return emits that single value, so
            // both commands below keep the enablement they had at construction even if the file
            // later appears or is removed.
            var fileExists = DoFileExists();

            CopyPathToClipboard = ReactiveCommand.Create(
                DoCopyPathToClipboard,
                fileExists);

            ShowInFolder = ReactiveCommand.Create(
                DoShowInFolder,
                fileExists);

            // Failures from opening the folder location are shown as an error message instead of
            // going unobserved on the command.
            ShowInFolder.ThrownExceptions.Subscribe(_messageService.ShowError);

            Delete = ReactiveCommand.Create(OnDelete);
            Delete.ThrownExceptions.Subscribe(_messageService.ShowError);

            // Enablement is a constant here as well: a side can be opened only when it has an
            // index entry, so a side that was deleted on its branch cannot be opened.
            var enableOpenMine = Observable.Return(conflict.Ours != null);
            OpenMine = ReactiveCommand.CreateFromTask(OnOpenOurVersion, enableOpenMine);

            var enableOpenTheirs = Observable.Return(conflict.Theirs != null);
            OpenTheirs = ReactiveCommand.CreateFromTask(OnOpenTheirVersion, enableOpenTheirs);

            ResolveUsingMine = ReactiveCommand.CreateFromTask(OnResolveUsingMine);

            ResolveUsingTheirs = ReactiveCommand.CreateFromTask(OnResolveUsingTheirs);

            // The hint is computed once, from the conflict as given at construction.
            Hint = BuildHint();
        }

        private string BuildHint()
        {
            // Every case other than both sides present gets the modified-versus-deleted wording;
            // for a path ops/restart.rb with both sides present the hint reads "ops/restart.rb has
            // been modified on both branches".
            if (_conflict.Ours != null && _conflict.Theirs != null)
                return $"{FullPath} has been modified on both branches";

            return $"{FullPath} has been modified on one branch, but deleted on the other.";
        }

        public string Hint { get; }

        public bool IsResolved
        {
            get => _isResolved;
            set => this.RaiseAndSetIfChanged(ref _isResolved, value);
        }

        public string RelativePath => _statusEntry.Path;

        public string FullPath => _statusEntry.Path;

        public GitFileStatus FileStatus
        {
            get => _fileStatus;
            private set => this.RaiseAndSetIfChanged(ref _fileStatus, value);
        }

        public ReactiveCommand<Unit, Unit> ShowInFolder { get; }
        public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }
        public ReactiveCommand<Unit, Unit> OpenMine { get; }
        public ReactiveCommand<Unit, Unit> ResolveUsingMine { get; }
        public ReactiveCommand<Unit, Unit> ResolveUsingTheirs { get; }
        public ReactiveCommand<Unit, Unit> OpenTheirs { get; }

        private void DoCopyPathToClipboard()
        {
            // The status entry path is resolved to an absolute path by the team service before it
            // is copied.
            var absolutePath = _teamService.GetFullPath(RelativePath);
            _fileService.CopyTextToClipboard(absolutePath);
        }

        private void OnDelete()
        {
            var message = $"Do you really want to delete {FullPath}?";
            // Only an explicit No cancels; any other dialog result goes on to remove the file.
            if (_messageService.ShowYesOrNo(message) == MessageBoxResult.No)
            {
                return;
            }

            _teamService.RemoveFile(RelativePath);
        }

        private IObservable<bool> DoFileExists()
        {
            var fullPath = _teamService.GetFullPath(RelativePath);
            return Observable.Return(_fileService.FileExists(fullPath));
        }

        private void DoShowInFolder()
        {
            // Path.GetDirectoryName yields the folder that contains the resolved file, and that
            // folder is what the file service opens.
            string path = Path.GetDirectoryName(_teamService.GetFullPath(_statusEntry.Path));
            _fileService.OpenFolderLocation(path);
        }

        private async Task OnOpenOurVersion()
        {
            try
            {
                // The blob is read synchronously on the calling thread and only deserialization is
                // awaited; Ours is non-null here because the command is enabled only when it
                // exists.
                var blobContent = _teamService.GetBlobContentText(_conflict.Ours.Id);
                var blobRunbook = await _runbookSerializer.DeserializeFromBlobAsync(blobContent, RelativePath);

                var runbook = _viewModelFactory.CreateRunbookViewModel(blobRunbook);

                // The suffix tells this copy apart from the working file and from the other side
                // when both are open at once.
                runbook.DisplayName = $"{blobRunbook.Name} (mine)";
                // FilePath is set to our side's path under the active repository root.
                var runbookPath = _teamService.ActiveRepository.Path.CombinePaths(_conflict.Ours.Path);

                runbook.FilePath = runbookPath;

                _documentManager.Open(runbook);
            }
            catch (RunbookStudioException ex)
            {
                // Only RunbookStudioException becomes a message here; any other exception leaves
                // the method through the command.
                ShowError($"Failed to open our version of the conflicted runbook. {ex.Message}");
            }
        }

        private async Task OnOpenTheirVersion()
        {
            try
            {
                // Follows the same steps as the method above, using the Theirs entry and a
                // "(theirs)" suffix.
                var blobContent = _teamService.GetBlobContentText(_conflict.Theirs.Id);
                var blobRunbook = await _runbookSerializer.DeserializeFromBlobAsync(blobContent, RelativePath);

                var runbook = _viewModelFactory.CreateRunbookViewModel(blobRunbook);

                runbook.DisplayName = $"{blobRunbook.Name} (theirs)";
                var runbookPath = _teamService.ActiveRepository.Path.CombinePaths(_conflict.Theirs.Path);

                runbook.FilePath = runbookPath;
               
                _documentManager.Open(runbook);
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to open their version of the conflicted runbook. {ex.Message}");
            }
        }

        /// <summary>
        /// There are three outcomes. With Ours missing, keeping mine keeps the deletion, so the
        /// file at Theirs' path is removed. With both sides present, our blob overwrites the
        /// working file before staging. With only Ours present, the working file is staged as it
        /// is.
        /// </summary>
        private async Task OnResolveUsingMine()
        {
            try
            {
                if (_conflict.Ours == null)
                {
                    // no ours => theirs is present => remove theirs
                    _teamService.RemoveFile(_conflict.Theirs.Path);
                    return;
                }

                if (_conflict.Theirs != null)
                {
                    await ResolveMergeConflict(_conflict.Ours);
                }

                // Staging records the chosen content in the index; in the both-present case the
                // write and reload are awaited first, so the staged file holds our blob.
                _teamService.Changes.Stage(_conflict.Ours.Path);
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to resolve the runbook using our version. {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors OnResolveUsingMine with the sides swapped: when they deleted the file and we
        /// edited it, keeping theirs removes our copy.
        /// </summary>
        private async Task OnResolveUsingTheirs()
        {
            try
            {
                if (_conflict.Theirs == null)
                {
                    // no theirs => ours is present => remove ours
                    _teamService.RemoveFile(_conflict.Ours.Path);
                    return;
                }

                if (_conflict.Ours != null)
                {
                    await ResolveMergeConflict(_conflict.Theirs);
                }

                _teamService.Changes.Stage(_conflict.Theirs.Path);
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to resolve the runbook using their version. {ex.Message}");
            }
        }

        private async Task ResolveMergeConflict(GitIndexEntry indexEntry)
        {
            var path = _teamService.ActiveRepository.Path.CombinePaths(indexEntry.Path);
            // The blob read and the file write run on the thread pool, off the caller's thread.
            await Task.Run(() =>
            {
                var text = _teamService.GetBlobContentText(indexEntry.Id);
                _fileService.WriteAllText(path, text);
            });

            // The reload is awaited only after the write has finished, so a document open at that
            // path picks up the new text.
            await _documentManager.ReloadDocumentAsync(path, false);
        }

        public void RefreshContextMenu(XamContextMenu contextMenu)
        {
            // The menu is cleared and rebuilt on each call, so items from an earlier call do not
            // pile up.
            contextMenu.Clear();

            contextMenu.AddMenuItem("Open mine", OpenMine);
            contextMenu.AddMenuItem("Open theirs", OpenTheirs);
            contextMenu.AddSeparator();

            // The labels name what each command does in this shape: with our side missing,
            // ResolveUsingMine removes the file, as in the first branch of OnResolveUsingMine.
            if (_conflict.Ours == null && _conflict.Theirs != null)
            {
                // Removed by us;
                contextMenu.AddMenuItem("Delete the file (mine)", ResolveUsingMine);
                contextMenu.AddMenuItem("Keep modified version (theirs)", ResolveUsingTheirs);
                contextMenu.AddSeparator();
            }
            else if (_conflict.Ours != null && _conflict.Theirs == null)
            {
                // Removed by them; 
                contextMenu.AddMenuItem("Keep modified version (mine)", ResolveUsingMine);
                contextMenu.AddMenuItem("Delete the file (theirs)", ResolveUsingTheirs); 
                contextMenu.AddSeparator();
            }
            else
            {
                // Both sides present, and also neither side set, fall through to the plain
                // keep-version labels.
                contextMenu.AddMenuItem("Keep my version", ResolveUsingMine);
                contextMenu.AddMenuItem("Keep their version", ResolveUsingTheirs);
                contextMenu.AddSeparator();
            }

            contextMenu.AddMenuItem("Show in folder", ShowInFolder);
            contextMenu.AddMenuItem("Copy path to clipboard", CopyPathToClipboard);
            contextMenu.AddSeparator();
            // Delete file asks for confirmation and removes the file whichever side would
            // otherwise be chosen.
            contextMenu.AddMenuItem("Delete file", Delete);
        }
    }
}
