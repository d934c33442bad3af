/*
 * Builds a new runbook from the dialog's type, file name and description, writes it into the
 * folder given at construction, and opens it. FilePath joins that folder with the typed name. Both
 * the validator and DoSave read FilePath, so the path that is checked for an existing file is the
 * same one that is written. DoValidate runs the shared validator against this instance. DoSave
 * builds either a graphical or a scripted runbook, serializes it to FilePath and then asks the
 * document manager to open that path.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Creates a new runbook file in a folder of the working directory, optionally with a header
    /// comment (scripted) or a README activity (graphical), and opens it.
    /// </summary>
    public sealed class AddRunbookViewModel : SaveDialogWindowBase, IAddRunbookViewModel
    {
        /// <summary>
        /// A single static instance serves every dialog; its rules keep no per-dialog state and
        /// read only the instance passed to ValidateAsync.
        /// </summary>
        private static readonly AddRunbookValidator Validator = new AddRunbookValidator();

        private readonly string _location;
        private readonly string _author;
        private readonly IRunbookSerializer _runbookSerializer;
        private readonly IDocumentManager _documentManager;
        private readonly IUserOptions _userOptions;

        /// <summary>
        /// The default matches the first entry of RunbookTypes.
        /// </summary>
        private RunbookType _runbookType = RunbookType.GraphPowerShell;
        private string _fileName;
        private string _description;
        /// <summary>
        /// Only true adds the comment or README; both null and false leave it out, because DoSave
        /// tests for true.
        /// </summary>
        private bool? _includeComment = true;

        public AddRunbookViewModel(
            string location,
            string author,
            IRunbookSerializer runbookSerializer,
            IDocumentManager documentManager,
            IMessageService messageService,
            IUserOptions userOptions)
            : base(messageService)
        {
            // The folder must be non-empty because FilePath combines it with the file name. The
            // author is not checked and goes as-is to the comment builder.
            _location = Ensure.String.IsNotNullOrEmpty(location, nameof(location));
            _author = author;
            _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer, nameof(runbookSerializer));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            _userOptions = Ensure.Any.IsNotNull(userOptions, nameof(userOptions));
        }

        public IEnumerable<RunbookType> RunbookTypes { get; } = new[]
        {
            RunbookType.GraphPowerShell,
            RunbookType.GraphPowerShellWorkflow,
            RunbookType.PowerShell,
            RunbookType.PowerShellWorkflow,
            RunbookType.Python3
        };

        public RunbookType RunbookType
        {
            get => _runbookType;
            set => this.RaiseAndSetIfChanged(ref _runbookType, value);
        }

        public string FileName
        {
            get => _fileName;
            set => this.RaiseAndSetIfChanged(ref _fileName, value);
        }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool? IncludeComment
        {
            get => _includeComment;
            set => this.RaiseAndSetIfChanged(ref _includeComment, value);
        }

        /// <summary>
        /// The file name in the folder, with the type's default extension when none is given.
        /// </summary>
        public string FilePath
        {
            get
            {
                // An empty name yields an empty path, and the validator's file-exists rule is
                // skipped in that case.
                if (FileName.IsNullOrEmpty()) return string.Empty;

                // "Deploy" gets the type's default extension appended. "Deploy.v2" or "Deploy.txt"
                // already counts as having an extension and is kept unchanged, whatever the
                // runbook type.
                var fileName = Path.HasExtension(FileName) ? FileName : FileName + RunbookType.GetDefaultExtension();
                return Path.Combine(_location, fileName);
            }
        }

        protected override async Task<bool?> DoSave()
        {
            // FilePath is read once, so the runbook name and the written file come from the same
            // value.
            var path = FilePath;
            // The same builder feeds both branches: it becomes the README activity's Process in a
            // graphical runbook, and it is cast to string for a scripted runbook's text.
            var comment = new RunbookCommentBuilder
            {
                Author = _author,
                Description = Description,
                RunbookType = RunbookType
            };

            IRunbook runbook;
            // Graphical types get an activity graph, and every other type gets a plain script.
            if (RunbookType.IsGraphical())
            {
                // The name drops only the last extension, so "Deploy.v2" is named "Deploy".
                var graphicalRunbook = new GraphicalRunbook
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    Description = Description,
                    RunbookType = RunbookType
                };

                if (IncludeComment == true)
                {
                    // The README activity is placed at (100, 100) and drawn in the user's
                    // configured activity stroke colour.
                    graphicalRunbook.AddOrUpdate(new WorkflowScriptActivity
                    {
                        Name = "README",
                        Description = Description,
                        Process = comment,
                        StrokeColor = _userOptions.ActivityStrokeColor,
                        Position = new System.Windows.Point(100, 100)
                    });
                }

                runbook = graphicalRunbook;
            }
            else
            {
                // Without the comment, a scripted runbook starts with an empty script rather than
                // a null one.
                runbook = new ScriptedRunbook
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    Description = Description,
                    RunbookType = RunbookType,
                    Script = IncludeComment == true ? (string)comment : string.Empty
                };
            }

            // The file is written before it is opened; if serialization throws, the open call is
            // not reached and the exception leaves DoSave.
            _runbookSerializer.SerializeToFile(runbook, path);
            await _documentManager.OpenRunbookAsync(path);
            return true;
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            // Validation is asynchronous, and its result carries the messages defined in
            // AddRunbookValidator.
            return await Validator.ValidateAsync(this);
        }

        private sealed class AddRunbookValidator : AbstractValidator<AddRunbookViewModel>
        {
            public AddRunbookValidator()
            {
                RuleFor(x => x.FileName)
                    .NotEmpty()
                    .WithMessage("You must provide a file name.");
                // The When guard keeps IsValidFileName from seeing null or empty names, which the
                // NotEmpty rule already reports.
                RuleFor(x => x.FileName)
                    .Must(x => x.IsValidFileName())
                    .When(x => x.FileName.IsNotNullOrEmpty())
                    .WithMessage("The file name contains characters that are not allowed.");
                // This checks the final path including any appended extension, so typing "Deploy"
                // conflicts with an existing file named "Deploy" plus the default extension.
                RuleFor(x => x.FilePath)
                    .Must(x => !File.Exists(x))
                    .When(x => x.FileName.IsNotNullOrEmpty())
                    .WithMessage("A file with this name already exists.");
            }
        }
    }
}
