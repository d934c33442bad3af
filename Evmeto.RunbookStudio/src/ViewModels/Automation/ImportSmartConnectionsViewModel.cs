/*
 * Backs a dialog that imports connections from a zip file, given a password and a rule for
 * connections that already exist. A browse command fills the path from an open-file dialog.
 * Validation runs the shared static validator on this instance, and saving passes the path,
 * password and duplicate rule to the connection service.
 */
using System.Diagnostics.CodeAnalysis;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System.Linq;
using System.Reactive;
using System.Security;
using System.Threading.Tasks;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ImportSmartConnectionsViewModel : SaveDialogWindowBase
    {
        private const string FileFilter = "Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";

        [SuppressMessage("Meziantou.Analyzer", "MA0048:File name must match type name", Justification = "No other validators in this assembly")]
        private static readonly ImportSmartConnectionsValidator Validator = new ImportSmartConnectionsValidator();

        private readonly IConnectionService _connectionService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Starts as Overwrite; see the constructor.
        /// </summary>
        private DuplicateHandling _duplicateBehavior;
        private string _filePath = string.Empty;

        private SecureString _password;

        public ImportSmartConnectionsViewModel(IConnectionService connectionService,
                                               IDialogService dialogService,
                                               IMessageService messageService) : base(messageService)
        {
            _connectionService = Ensure.Any.IsNotNull(connectionService, nameof(connectionService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            // Set through the property so bindings see the default; existing connections are
            // overwritten unless the user picks another option.
            DuplicateBehavior = DuplicateHandling.Overwrite;
            BrowseFilePath = ReactiveCommand.Create(OnBrowse);
        }

        public ReactiveCommand<Unit, Unit> BrowseFilePath { get; }

        public string FilePath
        {
            get => _filePath;
            set => this.RaiseAndSetIfChanged(ref _filePath, value);
        }

        public DuplicateHandling DuplicateBehavior
        {
            get => _duplicateBehavior;
            set => this.RaiseAndSetIfChanged(ref _duplicateBehavior, value);
        }

        public SecureString Password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }

        protected override Task<bool?> DoSave()
        {
            // Runs on the calling thread, unlike the export dialog's Task.Run, and the returned
            // task is already complete.
            _connectionService.ImportConnections(FilePath, Password, DuplicateBehavior);
            return Task.FromResult<bool?>(true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        private void OnBrowse()
        {
            // Only the first returned path is used; FirstOrDefault yields null when the dialog
            // returns none, and the current path is then kept.
            var filePath = _dialogService.ShowOpenFileDialog(FilePath, false, FileFilter).FirstOrDefault();

            if (filePath.IsNotNullOrEmpty())
            {
                FilePath = filePath;
            }
        }
    }
}
