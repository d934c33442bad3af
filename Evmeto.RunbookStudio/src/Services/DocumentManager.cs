/*
 * Keeps the studio's open runbook documents and its recent-files list, and saves that list to
 * MostRecentFiles.json in TargetDir. Documents sit in a source list exposed as a read-only
 * observable list. A throttled subscription makes a newly added document active, and each change
 * of ActiveDocument deactivates the previous document and activates the new one. Opening a runbook
 * deserializes it, wraps it in a view model, registers it for disposal and records it as recently
 * opened; every add, update or removal of a recent entry rewrites the file. When the repository's
 * head branch changes after the first one is seen, tracked documents without unsaved edits are
 * reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Newtonsoft.Json;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Services
{
    public class DocumentManager : ServiceBase, IDocumentManager
    {
        /// <summary>
        /// Holds the branch whose IsHead flag is set, or null when the team service reports none.
        /// </summary>
        private readonly ObservableAsPropertyHelper<GitBranch> _activeBranch;
        /// <summary>
        /// Collects both source lists, the branch helper, the activation subscription and each
        /// opened document, so Dispose releases them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp;
        private readonly IDialogService _dialogService;
        private readonly SourceList<IDocumentViewModel> _documents = new SourceList<IDocumentViewModel>();
        private readonly SourceList<RecentFileInfo> _recentFiles = new SourceList<RecentFileInfo>();
        private readonly IFileService _fileService;
        private readonly IRunbookSerializer _runbookSerializer;
        private readonly ITeamService _teamService;
        private readonly IViewModelFactory _viewModelFactory;
        private IDocumentViewModel _activeDocument;
        /// <summary>
        /// The document most recently activated by OnActiveDocumentChanged, so it can be
        /// deactivated when another one becomes active.
        /// </summary>
        private IDocumentViewModel _previousDocument;

        public DocumentManager(string targetDir, IDialogService dialogService,
            IFileService fileService, IMessageService messageService,
            ITeamService teamService, IRunbookSerializer runbookSerializer,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            TargetDir = Ensure.String.IsNotNullOrEmpty(targetDir, nameof(targetDir));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer, nameof(runbookSerializer));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Documents = _documents.AsObservableList();
            RecentFiles = _recentFiles.AsObservableList();

            // The throttle passes only the last changeset of a burst within 100 ms, so when
            // several runbooks open in quick succession the last one added ends up active;
            // ObserveOn sets ActiveDocument on the UI thread.
            IDisposable activateAddedDocument = Documents.Connect()
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .OnItemAdded(x => ActiveDocument = x)
                .Subscribe();

            // Filters to head branches and takes the first, so ActiveBranch becomes null when no
            // branch is head.
            _activeBranch = _teamService.Branches.Connect(x => x.IsHead)
                .ToCollection()
                .Select(x => x.FirstOrDefault())
                .ToProperty(this, x => x.ActiveBranch);

            // WhenAnyValue also emits the current value on subscribe, so this runs once at
            // construction with a null document, which only records null as the previous document.
            this.WhenAnyValue(x => x.ActiveDocument)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => OnActiveDocumentChanged());

            // WhereNotNull plus Skip(1) treats the first non-null head branch as the starting
            // state; only later branch changes reload documents, and errors are caught inside
            // OnBranchChangedAsync so the subscription keeps running.
            this.WhenAnyValue(x => x.ActiveBranch)
                .WhereNotNull()
                .Skip(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(async _ => await OnBranchChangedAsync())
                .Subscribe();

            _cleanUp = new CompositeDisposable(_documents, _recentFiles, _activeBranch, activateAddedDocument);
        }

        /// <inheritdoc />
        public GitBranch ActiveBranch => _activeBranch.Value;

        /// <summary>
        ///     Gets the application data directory for local Runbook Studio data.
        /// </summary>
        private string TargetDir { get; }

        /// <inheritdoc />
        public IDocumentViewModel ActiveDocument
        {
            get => _activeDocument;
            set => this.RaiseAndSetIfChanged(ref _activeDocument, value);
        }

        /// <inheritdoc />
        public void AddOrUpdate(RecentFileInfo item)
        {
            // Paths match case-insensitively; the old entry is removed and the item appended, so
            // the most recently touched file is always last in the list and in the saved file.
            RecentFileInfo existing = _recentFiles.Items.FirstOrDefault(x =>
                x.FilePath.Equals(item.FilePath, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                _recentFiles.Remove(existing);
            }

            _recentFiles.Add(item);

            SaveRecentFileList();
        }

        /// <inheritdoc />
        public void ClearUnpinnedDocuments()
        {
            // Pinned entries stay; the file is rewritten even when nothing was removed.
            List<RecentFileInfo> unpinned = _recentFiles.Items.Where(x => !x.IsPinned).ToList();
            _recentFiles.RemoveMany(unpinned);

            SaveRecentFileList();
        }

        /// <inheritdoc />
        public void CloseAllButThis(IDocumentViewModel document)
        {
            // A snapshot is taken because TryClose can remove documents from _documents while the
            // loop runs. An exception is logged and rethrown, which stops closing the remaining
            // documents.
            List<IDocumentViewModel> others = _documents.Items.Where(x => x != document).ToList();
            foreach (IDocumentViewModel doc in others)
            {
                try
                {
                    TryClose(doc);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public void CloseAllDocuments()
        {
            foreach (IDocumentViewModel doc in _documents.Items.ToList())
            {
                try
                {
                    TryClose(doc);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public IObservableList<IDocumentViewModel> Documents { get; }

        /// <inheritdoc />
        public void NewGraphPowerShellRunbook()
        {
            NewRunbook(RunbookType.GraphPowerShell);
        }

        /// <inheritdoc />
        public void NewGraphPowerShellWorkflowRunbook()
        {
            NewRunbook(RunbookType.GraphPowerShellWorkflow);
        }

        /// <inheritdoc />
        public void NewPowerShellRunbook()
        {
            NewRunbook(RunbookType.PowerShell);
        }

        /// <inheritdoc />
        public void NewPowerShellWorkflowRunbook()
        {
            NewRunbook(RunbookType.PowerShellWorkflow);
        }

        /// <inheritdoc />
        public void NewPython2Runbook()
        {
            NewRunbook(RunbookType.Python2);
        }

        /// <inheritdoc />
        public void NewRunbook(RunbookType runbookType)
        {
            // Untitled documents are counted by empty FilePath: with none open the name is
            // "Untitled", with one open it is "Untitled-1", with two "Untitled-2".
            int count = Documents.Items.Count(x => x.FilePath.IsNullOrEmpty());
            string runbookName = count == 0 ? "Untitled" : $"Untitled-{count}";
            IRunbookViewModel runbook = _viewModelFactory.CreateRunbookViewModel(runbookType, runbookName);
            runbook.DocumentManager = this;
            // Marks the new runbook as changed so it counts as unsaved, for example in SaveAll.
            runbook.MarkChanged(true);
            Open(runbook);
        }

        /// <inheritdoc />
        public async Task Open()
        {
            try
            {
                // Only RunbookStudioException is shown to the user; OpenRunbookAsync wraps its
                // read failures in that type, and files opened before a failing one stay open.
                string[] filePaths = _dialogService.ShowOpenRunbookFileDialog();
                await OpenRunbooksAsync(filePaths);
            }
            catch (RunbookStudioException e)
            {
                ShowError(e);
            }
        }

        /// <inheritdoc />
        public void Open(IDocumentViewModel document)
        {
            Ensure.Any.IsNotNull(document, nameof(document));

            // Adding to _documents also triggers the throttled activation set up in the
            // constructor.
            document.DocumentManager = this;
            _documents.Add(document);
            _cleanUp.Add(document);
        }

        /// <inheritdoc />
        public async Task OpenRunbookAsync(string filePath)
        {
            EnsureArg.IsNotNullOrEmpty(filePath);

            // An already open path is only activated; it is neither reloaded nor recorded in the
            // recent list again.
            Optional<IDocumentViewModel> existingFile = FindDocumentByPath(filePath);
            if (existingFile.HasValue)
            {
                ActiveDocument = existingFile.Value;
                return;
            }

            // Thrown before the try block, so this exception is not rewrapped by
            // OpenRunbookException.
            if (!_fileService.FileExists(filePath))
            {
                throw ExceptionFactory.RunbookFileNotFoundException(filePath);
            }

            try
            {
                // The overlay is disposed when the using block ends, including when
                // deserialization throws.
                using (ShowBusyOverlay("Opening runbook ..."))
                {
                    IRunbook runbook = await DeserializeRunbookFromFileAsync(filePath);

                    // An empty runbook name falls back to the file name, e.g. "C:\rb\Cleanup.ps1"
                    // gives "Cleanup".
                    runbook.Name = runbook.Name.IfNullOrEmpty(Path.GetFileNameWithoutExtension(filePath));
                    IRunbookViewModel viewModel = _viewModelFactory.CreateRunbookViewModel(runbook);
                    viewModel.FilePath = filePath;

                    // Accepting changes after setting FilePath keeps the freshly loaded document
                    // from counting as edited.
                    viewModel.AcceptChanges();

                    Open(viewModel);

                    UpdateRecentlyOpened(runbook, filePath);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from writing the recent-files list, becomes a
                // RunbookStudioException that names the path.
                throw OpenRunbookException(filePath, e);
            }
        }

        /// <inheritdoc />
        public async Task OpenRunbooksAsync(IEnumerable<string> filePaths)
        {
            Ensure.Any.IsNotNull(filePaths, nameof(filePaths));

            // Files open one at a time, and the first failure ends the loop.
            foreach (string filePath in filePaths) await OpenRunbookAsync(filePath);
        }

        /// <inheritdoc />
        public IObservableList<RecentFileInfo> RecentFiles { get; }

        /// <inheritdoc />
        public async Task ReloadAllDocumentsAsync(bool force = false)
        {
            using (ShowBusyOverlay("Reloading Documents"))
            {
                // Only documents backed by a file are reloaded, and unsaved edits are kept unless
                // force is set.
                foreach (IDocumentViewModel document in _documents.Items.Where(x =>
                    x.FilePath.IsNotNullOrEmpty()))
                {
                    if (!document.IsChanged || force) await document.ReloadAsync();
                }
            }
        }

        public IEnumerable<IDocumentViewModel> GetTrackedDocuments()
        {
            // Without an active repository no document counts as tracked.
            if (_teamService.ActiveRepository != null)
            {
                return _documents.Items.Where(x =>
                        x.FilePath.IsNotNullOrEmpty() && _teamService.Changes.IsTracked(x.FilePath));
            }

            return Enumerable.Empty<IDocumentViewModel>();
        }

        /// <inheritdoc />
        public async Task ReloadAllTrackedDocumentsAsync(bool force = false)
        {
            using (ShowBusyOverlay("Reloading Documents"))
            {
                foreach (IDocumentViewModel document in GetTrackedDocuments())
                {
                    if (!document.IsChanged || force) await document.ReloadAsync();
                }
            }
        }

        /// <inheritdoc />
        public async Task ReloadDocumentAsync(string filePath, bool force = false)
        {
            // An unknown path is ignored; the bool result of the overload is discarded.
            IDocumentViewModel document = FindDocumentByPath(filePath).ValueOrDefault();
            if (document == null)
            {
                return;
            }

            await ReloadDocumentAsync(document, force);
        }

        /// <inheritdoc />
        public void Remove(RecentFileInfo item)
        {
            _recentFiles.Remove(item);
            SaveRecentFileList();
        }

        /// <inheritdoc />
        public void Save(IDocumentViewModel document)
        {
            Ensure.Any.IsNotNull(document, nameof(document));

            // InvokeCommand runs the document's Save command once with Unit, but only when the
            // command can execute at that moment.
            Observable.Return(Unit.Default)
                .InvokeCommand(document.Save);
        }

        /// <inheritdoc />
        public void SaveAll()
        {
            foreach (IDocumentViewModel document in _documents.Items.Where(x => x.IsChanged))
                Save(document);
        }

        /// <inheritdoc />
        public void SaveAs(IDocumentViewModel document)
        {
            Ensure.Any.IsNotNull(document, nameof(document));

            Observable.Return(Unit.Default)
                .InvokeCommand(document.SaveAs);
        }

        /// <inheritdoc />
        public void TryClose(IDocumentViewModel document)
        {
            Ensure.Any.IsNotNull(document, nameof(document));

            // The document decides through the callback; when it refuses, it stays open and
            // active.
            document.CanClose(canClose =>
            {
                if (!canClose)
                {
                    return;
                }

                document.Deactivate(true);
                // Removal also disposes the document through _cleanUp.
                RemoveDocument(document);

                // Clears the selection once the last document closes, since none is left to
                // activate.
                if (!Documents.Items.Any())
                {
                    ActiveDocument = null;
                }
            });
        }

        public void TryCloseAllDocuments()
        {
            foreach (IDocumentViewModel document in _documents.Items.ToList())
            {
                TryClose(document);
            }
        }

        /// <inheritdoc />
        public void UpdateRecentlySaved(IRunbookViewModel viewModel)
        {
            Ensure.Any.IsNotNull(viewModel, nameof(viewModel));

            string filePath = viewModel.FilePath;

            // An existing entry keeps its LastOpened; a new one takes the file's last access time,
            // and both get LastModified set to now.
            RecentFileInfo recentFile = FindByPath(filePath) ??
                                        new RecentFileInfo(filePath, viewModel.RunbookType)
                                        {
                                            LastOpened = _fileService.GetLastAccessTime(filePath),
                                            Name = viewModel.RunbookName
                                        };

            recentFile.LastModified = DateTime.Now;

            AddOrUpdate(recentFile);
        }

        /// <inheritdoc />
        public void UpdateRecentlySaved(IRunbook runbook, string filePath)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // Same as the view-model overload, but the type and name come from the runbook model.
            RecentFileInfo recentFile = FindByPath(filePath) ??
                                        new RecentFileInfo(filePath, runbook.RunbookType)
                                        {
                                            LastOpened = _fileService.GetLastAccessTime(filePath),
                                            Name = runbook.Name
                                        };

            recentFile.LastModified = DateTime.Now;
            AddOrUpdate(recentFile);
        }

        public RecentFileInfo FindByPath(string filePath)
        {
            // Returns null when no entry matches; the comparison is ordinal and ignores case.
            return _recentFiles.Items.FirstOrDefault(x => x.FilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase));
        }
        public void Initialize()
        {
            // With no saved file the recent list stays empty.
            string recentFilesPath = Path.Combine(TargetDir, "MostRecentFiles.json");
            if (!_fileService.FileExists(recentFilesPath))
            {
                return;
            }

            string json = _fileService.ReadAllText(recentFilesPath);
            // Entries whose files no longer exist are dropped from memory only; the file on disk
            // keeps them until the next save.
            IEnumerable<RecentFileInfo> items = JsonConvert.DeserializeObject<List<RecentFileInfo>>(json)
                .Where(x => _fileService.FileExists(x.FilePath));

            foreach (RecentFileInfo item in items)
            {
                // Entries saved without LastOpened take LastModified instead, so both dates are
                // set on each loaded entry.
                if (!item.LastOpened.HasValue)
                {
                    item.LastOpened = item.LastModified;
                }

                _recentFiles.Add(item);
            }
        }

        /// <inheritdoc />
        public bool IsDocumentOpen(string path)
        {
            // Compares with invariant-culture case-insensitivity against each open document's
            // path.
            return _documents.Items.Any(x => path.Equals(x.FilePath, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <inheritdoc />
        public Optional<IDocumentViewModel> FindDocumentByPath(string filePath)
        {
            // Wraps the first open document whose path matches through EqualsIgnoreCase.
            return Optional.Some(_documents.Items.FirstOrDefault(x => filePath.EqualsIgnoreCase(x.FilePath)));
        }

        /// <inheritdoc />
        public void OpenRunbook(string filePath)
        {
            // Unlike OpenRunbookAsync, an open document or a missing file returns silently, with
            // no activation, exception or busy overlay.
            EnsureArg.IsNotNullOrEmpty(filePath);

            if (IsDocumentOpen(filePath) || !_fileService.FileExists(filePath))
            {
                return;
            }

            try
            {
                IRunbook runbook = DeserializeRunbookFromFile(filePath);

                runbook.Name = runbook.Name.IfNullOrEmpty(Path.GetFileNameWithoutExtension(filePath));
                IRunbookViewModel viewModel = _viewModelFactory.CreateRunbookViewModel(runbook);
                viewModel.FilePath = filePath;

                viewModel.AcceptChanges();

                Open(viewModel);

                UpdateRecentlyOpened(runbook, filePath);
            }
            catch (Exception e)
            {
                throw OpenRunbookException(filePath, e);
            }
        }

        /// <inheritdoc />
        public async Task<bool> ReloadDocumentAsync(IDocumentViewModel document, bool force = false)
        {
            Ensure.Any.IsNotNull(document, nameof(document));

            // Returns false without reloading when the document has unsaved edits and force is
            // false; returns true after a reload.
            if (document.IsChanged && !force) return false;

            using (ShowBusyOverlay("Reloading Document"))
            {
                await document.ReloadAsync();
                return true;
            }
        }

        /// <inheritdoc />
        public void UpdateRecentlyOpened(IRunbook runbook, string filePath)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // A new entry takes the file's last write time as LastModified; the name is then
            // refreshed from the runbook and LastOpened set to now.
            RecentFileInfo recentFile = FindByPath(filePath) ??
                                        new RecentFileInfo(filePath, runbook.RunbookType)
                                        {
                                            LastModified = _fileService.GetLastWriteTime(filePath)
                                        };

            recentFile.Name = runbook.Name;
            recentFile.LastOpened = DateTime.Now;
            AddOrUpdate(recentFile);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing _cleanUp also disposes each document still open.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        private IRunbook DeserializeRunbookFromFile(string filePath)
        {
            return _runbookSerializer.DeserializeFromFile(filePath);
        }

        private async Task<IRunbook> DeserializeRunbookFromFileAsync(string filePath)
        {
            return await _runbookSerializer.DeserializeFromFileAsync(filePath);
        }

        private void OnActiveDocumentChanged()
        {
            // The previous document is deactivated only when a different one became active;
            // closing passes true to Deactivate, switching passes false.
            if (_previousDocument != null && _previousDocument != ActiveDocument)
            {
                _previousDocument.Deactivate(false);
            }

            ActiveDocument?.Activate();
            _previousDocument = ActiveDocument;
        }

        /// <summary>
        /// Errors are shown rather than rethrown, and Unit is returned so SelectMany has a value to
        /// emit.
        /// </summary>
        private async Task<Unit> OnBranchChangedAsync()
        {
            try
            {
                await ReloadAllTrackedDocumentsAsync();
            }
            catch (Exception e)
            {
                ShowError(e);
            }

            return Unit.Default;
        }

        private static RunbookStudioException OpenRunbookException(string filePath, Exception cause)
        {
            // Only the cause's message is carried, appended after the path.
            return new RunbookStudioException(
                $"Failed to open runbook at '{filePath}'. {cause.Message.EnsureSentenceStartsWithUpper()}");
        }

        private void RemoveDocument(IDocumentViewModel document)
        {
            _documents.Remove(document);
            // CompositeDisposable.Remove disposes the document it removes.
            _cleanUp.Remove(document);
        }

        private void SaveRecentFileList()
        {
            string recentFilesPath = Path.Combine(TargetDir, "MostRecentFiles.json");
            // The whole list is written in its current order, oldest touched first.
            string contents = JsonConvert.SerializeObject(_recentFiles.Items);
            _fileService.WriteAllText(recentFilesPath, contents);
        }

        private void ShowError(Exception e)
        {
            _dialogService.ShowError(e);
        }
        /// <summary>
        /// The main window closes only when CanClose reports that every document closed.
        /// </summary>
        public void TryClose(bool? dialogResult = null)
        {
            CanClose(canClose =>
            {
                if (canClose)
                {
                    Application.Current.MainWindow?.Close();
                }
            });
        }

        public void CanClose(Action<bool> callback)
        {
            Ensure.Any.IsNotNull(callback, nameof(callback));

            // Each document is asked to close; the callback receives true only if no documents
            // remain once the loop ends.
            foreach (IDocumentViewModel document in _documents.Items.ToList())
            {
                TryClose(document);
            }

            callback(_documents.Count == 0);
        }
    }
}
