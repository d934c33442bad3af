/*
 * Edits a runbook whose body is a script held in a text document. The constructor loads the
 * runbook's script into the document, wires clipboard and editing commands that act on the
 * SelectionStart and SelectionLength range, and subscribes to text changes. After each pause in
 * typing the document text is copied back to Runbook.Script and the runbook is marked changed.
 * DisplayName follows the name and change flag with a trailing asterisk. On upload the document
 * text becomes the draft content, and reload clears undo history and refills the document from the
 * runbook.
 */
using Infragistics.Documents;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.Views.Runbook;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using ValidationResult = FluentValidation.Results.ValidationResult;
using Evmeto.RunbookStudio.Factories;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ScriptedRunbookViewModel : RunbookViewModelBase, IScriptedRunbookViewModel
    {
        #region Fields

        /// <summary>
        /// Shared by all instances; validates the runbook model, not the document.
        /// </summary>
        private static readonly ScriptedRunbookValidator Validator = new ScriptedRunbookValidator();

        private readonly IDisposable _cleanUp;

        /// <summary>
        /// Supplied by the view; with SelectionStart it defines the range that copy, cut, delete
        /// and paste use.
        /// </summary>
        private int _selectionLength;

        private int _selectionStart;

        /// <summary>
        /// Used only by SelectAll; while null, SelectAll does nothing.
        /// </summary>
        private IScriptedRunbookView _view;

        #endregion Fields

        #region Constructors

        public ScriptedRunbookViewModel(IScriptedRunbook runbook,
                                        IAzureService azureService,
                                        IDialogService dialogService,
                                        IDiscoveryService discoveryService,
                                        IFileService fileService,
                                        IMessageService messageService,
                                        IRunbookSerializer runbookSerializer,
                                        IViewModelFactory viewModelFactory) : base(runbook,
                                                                                   azureService,
                                                                                   dialogService,
                                                                                   discoveryService,
                                                                                   fileService,
                                                                                   messageService,
                                                                                   runbookSerializer,
                                                                                   viewModelFactory)
        {
            // The document starts with the runbook's stored script text.
            Script = new TextDocument();
            Script.InitializeText(runbook.Script);

            Copy = ReactiveCommand.Create(OnCopy);
            Cut = ReactiveCommand.Create(OnCut);
            Delete = ReactiveCommand.Create(OnDelete);
            Paste = ReactiveCommand.Create(OnPaste);
            // Scale-to-fit sets the zoom to 100 %, which is 1 in the 0.5 to 4 range set below.
            ScaleToFit = ReactiveCommand.Create<Unit>(_ => ZoomLevel = 1);
            SelectAll = ReactiveCommand.Create(OnSelectAll);

            // Zoom bounds; ScaleToFit's value of 1 lies between them.
            MaxZoomLevel = 4;
            MinZoomLevel = 0.5;

            // For example a runbook named Backup with IsChanged true is shown as Backup*.
            this
              .WhenAnyValue(x => x.RunbookName,
                            x => x.IsChanged,
                            FormatDisplayName)
              .BindTo(this, x => x.DisplayName);

            // Wraps the document's TextChanged event; throttling means a burst of typing triggers
            // one sync after the pause, and disposing the subscription detaches the handler.
            _cleanUp = Observable
                      .FromEventPattern<TextChangedEventArgs>(handler => Script.TextChanged += handler,
                                                            handler => Script.TextChanged -= handler)
                      .ThrottleUserInput()
                      .Subscribe(_ => OnTextChanged());
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The cast gives null if the base runbook does not implement IScriptedRunbook.
        /// </summary>
        public new IScriptedRunbook Runbook => base.Runbook as IScriptedRunbook;

        [NoChangeTracking]
        public int SelectionLength
        {
            get => _selectionLength;
            set => this.RaiseAndSetIfChanged(ref _selectionLength, value);
        }

        [NoChangeTracking]
        public int SelectionStart
        {
            get => _selectionStart;
            set => this.RaiseAndSetIfChanged(ref _selectionStart, value);
        }

        internal IScriptedRunbookView View
        {
            get => _view;
            set => this.RaiseAndSetIfChanged(ref _view, value);
        }

        #endregion Properties

        #region Implementation of IScriptedRunbookViewModel

        #region Implementation of IChangeTracking

        /// <summary>
        /// Only resets the flag; the document text and its undo history are left as they are.
        /// </summary>
        public override void AcceptChanges()
        {
            IsChanged = false;
        }

        #endregion Implementation of IChangeTracking

        #region Implementation of IRunbookViewModel

        public override ReactiveCommand<Unit, Unit> Copy { get; }

        public override ReactiveCommand<Unit, Unit> Cut { get; }

        public override ReactiveCommand<Unit, Unit> Delete { get; }

        public override ReactiveCommand<Unit, Unit> ScaleToFit { get; }

        public override ReactiveCommand<Unit, Unit> SelectAll { get; }

        public override void AddNewActivity(Activity activity)
        {
            // No visual component
        }

        #endregion Implementation of IRunbookViewModel

        #endregion Implementation of IScriptedRunbookViewModel

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        #region Implementation of IScriptedRunbookViewModel

        public TextDocument Script { get; set; }

        #endregion Implementation of IScriptedRunbookViewModel

        #region Implementation of IHasTaskScreen

        /// <summary>
        /// Delegates to the factory, passing this view model.
        /// </summary>
        public override IRunbookStudioScreen CreateTaskScreen()
        {
            return ViewModelFactory.CreateTaskViewModel(this);
        }

        #endregion Implementation of IHasTaskScreen

        #region Overrides of RunbookViewModelBase

        protected override Task<RunbookAsset> InitializeRunbookAsset(RunbookAsset runbookAsset)
        {
            // Reads the live document rather than Runbook.Script, so text typed within the
            // throttle window is still uploaded.
            var content = Script.CurrentSnapshot.GetText();

            runbookAsset.Draft.Content = new ValueHolder<string>(content);

            return Task.FromResult(runbookAsset);
        }

        protected override ValidationResult GetUploadValidationResult()
        {
            // Built per call because the upload validator needs the Azure service.
            return new UploadScriptedRunbookValidator(AzureService).Validate(Runbook);
        }

        protected override void OnReload()
        {
            // Undo history is cleared before the text is replaced, so undo cannot return to the
            // discarded edits; Delete with no range empties the document before the stored script
            // is loaded again.
            Script.ClearUndoRedoHistory(true);
            Script.Delete();
            Script.InitializeText(Runbook.Script);
        }

        protected override void OnValidate()
        {
            // Validates the model, whose Script may lag the document by the throttle delay.
            ValidationResult = Validator.Validate(Runbook);
        }

        #endregion Overrides of RunbookViewModelBase

        #region Private Methods

        private static string FormatDisplayName(string runbookName, bool isChanged)
        {
            return isChanged ? runbookName + "*" : runbookName;
        }

        private void OnCopy()
        {
            // For example SelectionStart 10 and SelectionLength 5 copy the characters at positions
            // 10 to 14.
            Clipboard.SetText(Script.CurrentSnapshot.GetText(SelectionStart, SelectionLength));
        }

        private void OnCut()
        {
            Clipboard.SetText(Script.CurrentSnapshot.GetText(SelectionStart, SelectionLength));
            // Copies before deleting so the removed text ends up on the clipboard.
            Script.Delete(SelectionStart, SelectionLength);
        }

        private void OnDelete()
        {
            Script.Delete(SelectionStart, SelectionLength);
        }

        private void OnPaste()
        {
            var text = Clipboard.GetText();
            // Replaces the selection with the clipboard text; with SelectionLength 0 this inserts
            // at SelectionStart.
            Script.Replace(text, SelectionStart, SelectionLength);
        }

        private void OnSelectAll()
        {
            View?.SelectAll();
        }

        private void OnTextChanged()
        {
            // Copies the whole document into the model and then calls MarkChanged so the model and
            // change state follow the editor.
            Runbook.Script = Script.CurrentSnapshot.GetText();
            MarkChanged(true);
        }

        #endregion Private Methods
    }
}
