/*
 * Serves as the shared base for runbook editor documents, linking an IRunbook model to bindable
 * properties, reactive commands, file save and reload, and uploads of drafts to an Azure
 * Automation account. The constructor copies the runbook's settings into properties and wires Rx
 * pipelines that write edits back to the model. Tracked property changes flow through a throttled
 * MarkChanged, which raises ValidationRequested, which after a further pause runs the subclass's
 * OnValidate. Derived classes supply the editing surface, the task screen, reload handling,
 * validation, and how an uploaded RunbookAsset is filled in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using NLog;
using ReactiveUI;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class RunbookViewModelBase : RunbookStudioScreen, IRunbookViewModel
    {
        /// <summary>
        /// Holds the two property helpers below so that Dispose(bool) releases them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly IMessageService _messageService;
        private readonly IRunbookSerializer _runbookSerializer;
        private readonly ObservableAsPropertyHelper<bool> _isAzureConnected;
        private readonly ObservableAsPropertyHelper<AutomationAccount> _automationAccount;
        /// <summary>
        /// Mutable backing store for ValidationFailures; it is refilled from
        /// ValidationResult.Errors each time that collection changes.
        /// </summary>
        private readonly SourceList<ValidationFailure> _validationFailures = new SourceList<ValidationFailure>();
        private LogActivityTrace _logActivityTrace;
        private RunbookAsset _runbookAsset;
        private bool _isPanning;
        private string _description;
        private string _filePath;
        private bool _isChanged;
        private bool _isPointerEnabled;
        private bool _logProgress;
        private bool _logVerbose;
        private string _runbookName;
        private int _selectedGroupIndex;
        private bool _validationRequested;
        private ValidationResult _validationResult;
        private double _zoomLevel;

        protected RunbookViewModelBase(
            IRunbook runbook,
            IAzureService azureService,
            IDialogService dialogService,
            IDiscoveryService discoveryService,
            IFileService fileService,
            IMessageService messageService,
            IRunbookSerializer runbookSerializer,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            AzureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            DialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            DiscoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            FileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            ViewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer, nameof(runbookSerializer));

            // These assignments run before the write-back subscriptions below exist, so loading
            // the initial values does not write anything back into the runbook.
            RunbookName = runbook.Name;
            RunbookType = runbook.RunbookType;
            Description = runbook.Description;

            LogActivityTrace = runbook.LogActivityTrace;
            LogVerbose = runbook.LogVerbose;
            LogProgress = runbook.LogProgress;

            RunbookType = runbook.RunbookType;

            ValidationResult = new ValidationResult();
            ValidationFailures = _validationFailures.AsObservableList();

            // Zoom is clamped to this range by OnZoomIn and OnZoomOut, while Zoom100 resets it to
            // the 1.0 starting value.
            MinZoomLevel = 0.5;
            MaxZoomLevel = 1.8;
            ZoomLevel = 1;

            // Mirrors the service's sign-in state into a read-only property, so the Azure command
            // gate below can observe it.
            _isAzureConnected = this
                .WhenAnyValue(x => x.AzureService.IsSignedIn)
                .ToProperty(this, x => x.IsAzureConnected)
                .DisposeWith(_cleanUp);

            _automationAccount = this
                .WhenAnyValue(x => x.AzureService.ActiveAutomationAccount)
                .ToProperty(this, x => x.AutomationAccount)
                .DisposeWith(_cleanUp);

            Close = ReactiveCommand.Create(() => { TryClose(); });
            Close.ThrownExceptions.Subscribe(ShowError);

            CloseAll = ReactiveCommand.Create(OnCloseAll);
            CloseAll.ThrownExceptions.Subscribe(ShowError);

            CloseAllButThis = ReactiveCommand.Create(OnCloseAllButThis);
            CloseAllButThis.ThrownExceptions.Subscribe(ShowError);

            // Enables the folder and clipboard commands only once the document has a file path, so
            // an unsaved document cannot use them.
            var clipboardCommandsEnabled = this
                .WhenAnyValue(x => x.FilePath)
                .Select(x => x.IsNotNullOrEmpty());

            OpenFolderLocation = ReactiveCommand.Create(OnOpenFolderLocation, clipboardCommandsEnabled);
            CopyFilePathToClipboard = ReactiveCommand.Create(OnCopyFilePathToClipboard, clipboardCommandsEnabled);

            // Save is available only while IsChanged is true, whereas SaveAs stays enabled at all
            // times.
            var saveCommandsEnabled = this.WhenAnyValue(x => x.IsChanged);
            Save = ReactiveCommand.Create(OnSave, saveCommandsEnabled);
            Save.ThrownExceptions.Subscribe(ShowError);

            SaveAs = ReactiveCommand.Create(OnSaveAs);
            SaveAs.ThrownExceptions.Subscribe(ShowError);

            // Select and pan modes switch each other off: select mode can run only while panning,
            // pan mode only while not panning, and neither works unless IsPointerEnabled is true.
            var canEnableSelectMode = this.WhenAnyValue(x => x.IsPointerEnabled, x => x.IsPanning, (x, y) => x && y);
            EnableSelectMode = ReactiveCommand.Create(() => { IsPanning = false; }, canEnableSelectMode);
    
            var canEnablePanMode = this.WhenAnyValue(x => x.IsPointerEnabled, x => x.IsPanning, (x, y) => x && !y);
            EnablePanMode = ReactiveCommand.Create(() => { IsPanning = true; }, canEnablePanMode);

            ZoomIn = ReactiveCommand.Create(OnZoomIn);
            ZoomOut = ReactiveCommand.Create(OnZoomOut);
            Zoom100 = ReactiveCommand.Create(OnZoom100);

            // Upload and test stay enabled only when all three hold together: the runbook has a
            // name, the service is signed in, and an automation account is active.
            var azureCommandsEnabled = Observable.CombineLatest(
                this.WhenAnyValue(x => x.RunbookName),
                this.WhenAnyValue(x => x.IsAzureConnected),
                this.WhenAnyValue(x => x.AutomationAccount),
                (runbookName, isConnected, automationAccount) =>
                    runbookName.IsNotNullOrEmpty() && isConnected && automationAccount != null);

            UploadDraft = ReactiveCommand.CreateFromTask(OnUploadRunbookDraft, azureCommandsEnabled);
            TestDraft = ReactiveCommand.CreateFromTask(OnTestRunbookDraft, azureCommandsEnabled);

            // WhenAnyValue emits the current value on subscribe, so Skip(1) leaves that first
            // value out and only later edits are written into whichever object Runbook refers to
            // at that moment.
            this.WhenAnyValue(x => x.RunbookName).Skip(1).Subscribe(x => Runbook.Name = x);
            this.WhenAnyValue(x => x.Description).Skip(1).Subscribe(x => Runbook.Description = x);
            this.WhenAnyValue(x => x.LogActivityTrace).Skip(1).Subscribe(x => Runbook.LogActivityTrace = x);
            this.WhenAnyValue(x => x.LogProgress).Skip(1).Subscribe(x => Runbook.LogProgress = x);
            this.WhenAnyValue(x => x.LogVerbose).Skip(1).Subscribe(x => Runbook.LogVerbose = x);

            // Only property names that IsTracked accepts mark the document changed, and the 250 ms
            // throttle folds a burst of edits into one MarkChanged call after the edits stop.
            Changed
                .Where(x => this.IsTracked(x.PropertyName))
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .Subscribe(x => MarkChanged());

            // Resetting ValidationRequested to false before validating lets a later request set it
            // to true again, which fires a fresh change; RaiseAndSetIfChanged would not fire if
            // the value were left at true.
            this.WhenAnyValue(x => x.ValidationRequested)
                .Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .Where(x => x)
                .Do(_ => ValidationRequested = false)
                .Subscribe(_ =>
                {
                    OnValidate();
                });

            // The list is cleared and refilled inside one Edit call, so subscribers to
            // ValidationFailures see a single batched change instead of a removal followed by
            // additions.
            this.WhenAnyValue(x => x.ValidationResult.Errors)
                .Subscribe(errors =>
                {
                    _validationFailures.Edit(innerList =>
                    {
                        innerList.Clear();
                        innerList.AddRange(errors);
                    });
                });

            // Keeps the tab title in step with the name and dirty state, for example "Deploy"
            // becomes "Deploy*" while changed.
            this
                .WhenAnyValue(x => x.RunbookName, x => x.IsChanged, FormatDisplayName)
                .BindTo(this, x => x.DisplayName);
        }

        public ReactiveCommand<Unit, Unit> Close { get; }
        public ReactiveCommand<Unit, Unit> CloseAll { get; }
        public ReactiveCommand<Unit, Unit> CloseAllButThis { get; }
        public ReactiveCommand<Unit, bool> Save { get; }
        public ReactiveCommand<Unit, bool> SaveAs { get; }

        protected IAzureService AzureService { get; }
        public IDialogService DialogService { get; }
        protected IDiscoveryService DiscoveryService { get; }
        protected IFileService FileService { get; }

        [NoChangeTracking] public bool IsAzureConnected => _isAzureConnected.Value;
        [NoChangeTracking] public AutomationAccount AutomationAccount => _automationAccount.Value;
    
        [NoChangeTracking]
        public bool IsPointerEnabled
        {
            get { return _isPointerEnabled; }
            set { this.RaiseAndSetIfChanged(ref _isPointerEnabled, value); }
        }

        [NoChangeTracking] public double MaxZoomLevel { get; protected set; }
        [NoChangeTracking] public double MinZoomLevel { get; protected set; }

        [NoChangeTracking]
        public RunbookAsset RunbookAsset
        {
            get { return _runbookAsset; }
            set { this.RaiseAndSetIfChanged(ref _runbookAsset, value); }
        }

        public ReactiveCommand<Unit, Unit> TestDraft { get; }
        public ReactiveCommand<Unit, bool> UploadDraft { get; }

        public ReactiveCommand<Unit, Unit> CopyFilePathToClipboard { get; }
        public ReactiveCommand<Unit, Unit> OpenFolderLocation { get; }

        [NoChangeTracking]
        public bool ValidationRequested
        {
            get { return _validationRequested; }
            set { this.RaiseAndSetIfChanged(ref _validationRequested, value); }
        }

        protected IViewModelFactory ViewModelFactory { get; }

        #region IDocumentViewModel Members

        [NoChangeTracking]
        public bool IsChanged
        {
            get { return _isChanged; }
            set { this.RaiseAndSetIfChanged(ref _isChanged, value); }
        }

        /// <summary>
        /// Closing goes through the document manager instead of the base screen, so DocumentManager
        /// must be set before Close is used.
        /// </summary>
        public override void TryClose(bool? dialogResult = null)
        {
            DocumentManager.TryClose(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IDocumentManager DocumentManager { get; set; }

        [NoChangeTracking]
        public string FilePath
        {
            get { return _filePath; }
            set { this.RaiseAndSetIfChanged(ref _filePath, value); }
        }

        /// <summary>
        /// The runbook name, without a folder or extension, is offered as the default name in save
        /// dialogs.
        /// </summary>
        public string GetDefaultFilePath()
        {
            return RunbookName;
        }

        [NoChangeTracking]
        public bool IsPanning
        {
            get => _isPanning;
            set => this.RaiseAndSetIfChanged(ref _isPanning, value);
            }

        /// <summary>
        /// Passing false clears the dirty flag, but validation is requested in either case.
        /// </summary>
        public void MarkChanged(bool isChanged = true)
        {
            IsChanged = isChanged;
            ValidationRequested = true;
        }

        public ReactiveCommand<Unit, Unit> EnablePanMode { get; }

        public ReactiveCommand<Unit, Unit> Paste { get; protected set; }

        /// <summary>
        /// Deserializes the file synchronously while showing a busy cursor, and returns at once
        /// when the document has never been saved.
        /// </summary>
        public void Reload()
        {
            if (FilePath.IsNullOrEmpty()) return;

            using (ShowBusyCursor())
            {
                LoadReloadedRunbook(_runbookSerializer.DeserializeFromFile(FilePath));
            }
        }
        
        /// <summary>
        /// Unlike Reload, re-runs OnActivate afterwards when this document is active, so validation
        /// is requested again and the task screen is rebuilt for the new content.
        /// </summary>
        public async Task ReloadAsync()
        {
            if (FilePath.IsNullOrEmpty()) return;

            LoadReloadedRunbook(await _runbookSerializer.DeserializeFromFileAsync(FilePath));

            if (IsActive)
            {
                OnActivate();
            }
        }

        /// <summary>
        /// A runbook with no name takes its file name without extension, so an empty name loaded
        /// from Backup.ps1 becomes Backup. Runbook is swapped in first, so the write-back
        /// subscriptions then write into the new model, and the subclass reloads before
        /// AcceptChanges runs.
        /// </summary>
        private void LoadReloadedRunbook(IRunbook runbook)
        {
            runbook.Name = runbook.Name.IfNullOrEmpty(Path.GetFileNameWithoutExtension(FilePath));

            Runbook = runbook;
            RunbookName = runbook.Name;
            Description = runbook.Description;
            LogActivityTrace = runbook.LogActivityTrace;
            LogVerbose = runbook.LogVerbose;
            LogProgress = runbook.LogProgress;

            OnReload();
            AcceptChanges();
        }

        /// <summary>
        /// Saves to the current path only when its file name matches RunbookName, compared with
        /// EqualsIgnoreCase. For example, Old.ps1 with RunbookName New opens the save dialog
        /// proposing New. A cancelled dialog gives an empty path and returns false.
        /// </summary>
        private bool OnSave()
        {
            var filePath = FilePath;
            if (filePath.IsNullOrEmpty()
                || !Path.GetFileNameWithoutExtension(filePath).EqualsIgnoreCase(RunbookName))
            {
                var defaultExt = RunbookType.GetDefaultExtension();
                var filter = RunbookType.GetRunbookFileFilter();
                filePath = DialogService.ShowSaveFileDialog(GetDefaultFilePath(), filter, defaultExt);
            }

            return filePath.IsNotNullOrEmpty() && OnSave(filePath);
        }

        /// <summary>
        /// Always asks for a path, and returns false when the dialog is cancelled.
        /// </summary>
        private bool OnSaveAs()
        {
            var defaultExt = RunbookType.GetDefaultExtension();
            var filter = RunbookType.GetRunbookFileFilter();
            var filePath = DialogService.ShowSaveFileDialog(GetDefaultFilePath(), filter, defaultExt);
            return filePath.IsNotNullOrEmpty() && OnSave(filePath);
        }

        #endregion

        public ReactiveCommand<Unit, Unit> ZoomIn { get; }
        public ReactiveCommand<Unit, Unit> ZoomOut { get; }
        public ReactiveCommand<Unit, Unit> Zoom100 { get; }

        public ReactiveCommand<Unit, Unit> EnableSelectMode { get; }

        /// <summary>
        /// Steps by 0.1 and caps at MaxZoomLevel, so 1.75 + 0.1 = 1.85 is held at 1.8.
        /// </summary>
        private void OnZoomIn()
        {
            ZoomLevel = Math.Min(MaxZoomLevel, ZoomLevel + 0.1);
        }

        /// <summary>
        /// Steps down by 0.1 and floors at MinZoomLevel, so 0.55 - 0.1 = 0.45 is held at 0.5.
        /// </summary>
        private void OnZoomOut()
        {
            ZoomLevel = Math.Max(MinZoomLevel, ZoomLevel - 0.1);
        }

        private void OnZoom100()
        {
            ZoomLevel = 1.0;
        }
        
        [NoChangeTracking]
        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set { this.RaiseAndSetIfChanged(ref _zoomLevel, value); }
        }

        /// <summary>
        /// An unchanged document closes at once. Otherwise Yes closes only if the save succeeds, No
        /// calls AcceptChanges and closes without saving, and Cancel keeps the document open.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            Ensure.Any.IsNotNull(callback, nameof(callback));
            
            if (!IsChanged)
            {
                callback(true);
                return;
            }

            switch (DialogService.ShowYesNoCancel(
                $"Save changes to runbook '{RunbookName}' before closing?", "Save Changes?"))
            {
                case MessageBoxResult.Yes:
                    callback(OnSave());
                    break;
                case MessageBoxResult.No:
                    AcceptChanges();
                    callback(true);
                    break;
                case MessageBoxResult.Cancel:
                    callback(false);
                    break;
            }
        }

        #region IRunbookViewModel Members

        [NoChangeTracking]
        public int SelectedGroupIndex
        {
            get { return _selectedGroupIndex; }
            set { this.RaiseAndSetIfChanged(ref _selectedGroupIndex, value); }
        }

        public string Description
        {
            get { return _description; }
            set { this.RaiseAndSetIfChanged(ref _description, value); }
        }

        /// <summary>
        /// Derived from the runbook type on each read, so it never raises change notifications of
        /// its own.
        /// </summary>
        public bool IsCheckpointSupported
        {
            get { return RunbookType.SupportsWorkflow(); }
        }

        public bool IsExceptionHandlingSupported
        {
            get { return RunbookType.IsGraphical(); }
        }

        public LogActivityTrace LogActivityTrace
        {
            get { return _logActivityTrace; }
            set { this.RaiseAndSetIfChanged(ref _logActivityTrace, value); }
        }

        public bool LogProgress
        {
            get { return _logProgress; }
            set { this.RaiseAndSetIfChanged(ref _logProgress, value); }
        }

        public bool LogVerbose
        {
            get { return _logVerbose; }
            set { this.RaiseAndSetIfChanged(ref _logVerbose, value); }
        }

        /// <summary>
        /// Uploads the draft first and opens the test job dialog only when the upload succeeds,
        /// passing the RunbookAsset that the upload just stored.
        /// </summary>
        public async Task OnTestRunbookDraft()
        {
            var automationAccount = AzureService.ActiveAutomationAccount;
            if (automationAccount == null) return;

            if (!await OnUploadRunbookDraft()) return;

            DialogService.ShowRunbookTestJobDialog(RunbookAsset);
        }

        /// <summary>
        /// Reuses the account's runbook of the same name if the lookup finds one, or creates a new
        /// one otherwise, and copies the editor's settings onto it. The caller must make sure
        /// ActiveAutomationAccount is not null, because a new asset reads its Id; both callers here
        /// check for that first.
        /// </summary>
        protected async Task<RunbookAsset> GetRunbookAsset()
        {
            var automationAccount = AzureService.ActiveAutomationAccount;

            var runbookAsset = AzureService.LookupByName<RunbookAsset>(automationAccount, RunbookName) 
                               ?? new RunbookAsset(RunbookName, automationAccount.Id);

            runbookAsset.MarkAsModifiedOnPrem();
            runbookAsset.Description = Description;
            runbookAsset.LogActivityTrace = LogActivityTrace;
            runbookAsset.LogProgress = LogProgress;
            runbookAsset.LogVerbose = LogVerbose;
            runbookAsset.RunbookType = RunbookType;
            
            return await InitializeRunbookAsset(runbookAsset);
        }

        /// <summary>
        /// Follows a fixed order: check the account and validation, build the asset under a busy
        /// cursor, ask before overwriting, and then upload under an overlay. The returned asset is
        /// stored in RunbookAsset, which ConfirmUploadDraft compares against on the next upload.
        /// Any exception is shown and turned into false.
        /// </summary>
        private async Task<bool> OnUploadRunbookDraft()
        {
            try
            {
                var automationAccount = AzureService.ActiveAutomationAccount;
                if (automationAccount == null || !CheckForUploadErrors()) return false;

                RunbookAsset runbookAsset = null;
                using (ShowBusyCursor())
                {
                    runbookAsset = await GetRunbookAsset();
                }

                if (!ConfirmUploadDraft(runbookAsset)) return false;

                using (ShowBusyOverlay($"Uploading runbook draft to {automationAccount} ..."))
                {
                    var updatedRunbookAsset = await AzureService.CreateOrUpdateAutomationResource(runbookAsset);
                    RunbookAsset = updatedRunbookAsset;

                    return true;
                }
            }
            catch (Exception ex)
            {
                ShowError($"Failed to upload runbook draft to Azure. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Goes through the same throttled pipeline as edits, so OnValidate runs after the 500 ms
        /// pause instead of right away.
        /// </summary>
        public void ForceValidation()
        {
            ValidationRequested = true;
        }

        /// <summary>
        /// Empty by default, so derived editors that have connections to resolve override it.
        /// </summary>
        public virtual void ResolveSmartConnections()
        {
        }

        [NoChangeTracking]
        public IRunbook Runbook { get; protected set; }

        public string RunbookName
        {
            get { return _runbookName; }
            set { this.RaiseAndSetIfChanged(ref _runbookName, value); }
        }

        public RunbookType RunbookType { get; }
        public IObservableList<ValidationFailure> ValidationFailures { get; }

        [NoChangeTracking]
        public ValidationResult ValidationResult
        {
            get { return _validationResult; }
            protected set { this.RaiseAndSetIfChanged(ref _validationResult, value); }
        }

        #endregion

        public override string ToString() => DisplayName;

        public abstract void AcceptChanges();
        protected virtual void Dispose(bool disposing) => _cleanUp.Dispose();
        /// <summary>
        /// The base version returns an empty, valid result, so uploads go through unless a subclass
        /// reports failures.
        /// </summary>
        protected virtual ValidationResult GetUploadValidationResult() => new ValidationResult();
        /// <summary>
        /// Activation requests validation and publishes this document's task screen through the
        /// message service.
        /// </summary>
        protected override void OnActivate()
        {
            ValidationRequested = true;
            ShowTaskScreen();
            }

        public void ShowTaskScreen()
        {
            var taskScreen = CreateTaskScreen();
            _messageService.ActivateTaskScreen(taskScreen);
        }

        public abstract ReactiveCommand<Unit, Unit> Copy { get; }
        public abstract ReactiveCommand<Unit, Unit> Cut { get; }
        public abstract ReactiveCommand<Unit, Unit> Delete { get; }
        public abstract ReactiveCommand<Unit, Unit> ScaleToFit { get; }
        public abstract ReactiveCommand<Unit, Unit> SelectAll { get; }

        public abstract void AddNewActivity(Activity activity);
        protected abstract Task<RunbookAsset> InitializeRunbookAsset(RunbookAsset runbookAsset);
        public abstract IRunbookStudioScreen CreateTaskScreen();
        protected abstract void OnReload();
        protected abstract void OnValidate();

        /// <summary>
        /// A valid result allows the upload. Otherwise the user decides in the validation dialog,
        /// and a null dialog result counts as a refusal.
        /// </summary>
        private bool CheckForUploadErrors()
        {
            var validationResult = GetUploadValidationResult();
            if (validationResult.IsValid)
            {
                return true;
            }

            return DialogService.ShowValidationResultDialog(RunbookName, validationResult) ?? false;
        }

        private static string FormatDisplayName(string runbookName, bool isChanged)
        {
            if (!isChanged)
                return runbookName;

            return $"{runbookName}*";
        }

        private void OnCloseAllButThis()
        {
            DocumentManager.CloseAllButThis(this);
        }

        private void OnCloseAll()
        {
            DocumentManager.CloseAllDocuments();
        }

        /// <summary>
        /// The command is already disabled for an empty path, and Ensure still throws if FilePath
        /// is null when the method is called directly.
        /// </summary>
        private void OnCopyFilePathToClipboard()
        {
            Ensure.String.IsNotNull(FilePath);
            FileService.CopyTextToClipboard(FilePath);
        }

        /// <summary>
        /// Opens the folder that holds the file, not the file itself.
        /// </summary>
        private void OnOpenFolderLocation()
        {
            Ensure.String.IsNotNull(FilePath);
            var directory = Path.GetDirectoryName(FilePath);
            FileService.OpenFolderLocation(directory);
        }

        /// <summary>
        /// Writes the runbook, takes the new path, and registers the document as recently saved.
        /// Only RunbookStudioException is caught and reported as a false result, so other
        /// exceptions propagate to the command's ThrownExceptions handler.
        /// </summary>
        private bool OnSave(string filePath)
        {
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            using (ShowBusyCursor())
            {
                try
                {
                    _runbookSerializer.SerializeToFile(Runbook, filePath, true);
                    FilePath = filePath;

                    AcceptChanges();
                    AcceptChanges();
                    DocumentManager.UpdateRecentlySaved(this);

                    return true;
                }
                catch (RunbookStudioException ex)
                {
                    ShowError($"Failed to save runbook {RunbookName}. {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// No cloud creation time means the account has no such runbook yet, so the upload goes
        /// ahead. With no earlier upload to compare against, the user is asked. Otherwise the user
        /// is asked only if the runbook's or its draft's cloud modified time differs from the last
        /// uploaded copy, for example when another session edited it since then.
        /// </summary>
        private bool ConfirmUploadDraft(RunbookAsset runbookAsset)
        {
            bool ShowConfirmationMessage()
            {
                var automationAccount = AzureService.ActiveAutomationAccount;
                var message = $"The Automation account '{automationAccount}' has a runbook named '{RunbookName}'" +
                              " which may be different from this version. Do you want to overwrite it?'";

                return (DialogService.ShowYesOrNo(message) == MessageBoxResult.Yes);
            }

            if (runbookAsset?.CloudCreationTime == null) return true;

            if (RunbookAsset == null)
            {
                return ShowConfirmationMessage();
            }

            if (runbookAsset.CloudModifiedTime != RunbookAsset.CloudModifiedTime)
            {
                return ShowConfirmationMessage();
            }

            var draftCloudModifiedTime = RunbookAsset.Draft?.CloudModifiedTime;
            return draftCloudModifiedTime == runbookAsset.Draft?.CloudModifiedTime 
                   || ShowConfirmationMessage();
        }
    }
}
