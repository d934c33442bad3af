/*
 * Represents one changed file of a commit in a change list and offers three actions on it: copy
 * its full path, open its containing folder, and open the file's content at that commit as a
 * runbook document. The constructor captures the paths and status from the change entry and the
 * repository active at creation time. The commands' availability is fixed at that point too. Open
 * reads the stored content through the team service, deserializes it and hands a new runbook view
 * model to the document manager.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class GitChangeEntryViewModel : ReactiveObject, IGitChangeEntryViewModel
    {
        /// <summary>
        /// Used to read the file's content and, through its string form, to build the document
        /// title.
        /// </summary>
        private readonly GitCommit _commit;
        private readonly IDocumentManager _documentManager;
        private readonly IDiscoveryService _discoveryService;
        private readonly IFileService _fileService;
        private readonly ITeamService _teamService;
        private readonly IRunbookSerializer _runbookSerializer;
        private readonly IViewModelFactory _viewModelFactory;

        public GitChangeEntryViewModel(
            GitCommit commit,
            GitChangeEntry changeEntry,
            IDialogService dialogService,
            IDiscoveryService discoveryService,
            IDocumentManager documentManager,
            IFileService fileService,
            ITeamService teamService,
            IRunbookSerializer runbookSerializer,
            IViewModelFactory viewModelFactory)
        {
            _commit = Ensure.That(commit).IsNotNull().Value;
            Ensure.That(changeEntry, nameof(changeEntry)).IsNotNull();
            // The dialog service is checked but not stored; it is used only to show each command's
            // thrown exceptions.
            Ensure.That(dialogService, nameof(dialogService)).IsNotNull();
            _discoveryService = Ensure.That(discoveryService, nameof(discoveryService)).IsNotNull().Value;
            _documentManager = Ensure.That(documentManager, nameof(documentManager)).IsNotNull().Value;
            _fileService = Ensure.That(fileService, nameof(fileService)).IsNotNull().Value;
            _teamService = Ensure.That(teamService, nameof(teamService)).IsNotNull().Value;
            _runbookSerializer = Ensure.That(runbookSerializer, nameof(runbookSerializer)).IsNotNull().Value;   
            _viewModelFactory = Ensure.That(viewModelFactory, nameof(viewModelFactory)).IsNotNull().Value;

            Path = changeEntry.Path;
            // Path is relative to the working copy of the repository that is active at
            // construction; if Path were rooted, Path.Combine would return it unchanged.
            FullPath = System.IO.Path.Combine(teamService.ActiveRepository.Path, Path);
            ChangeStatus = changeEntry.Status;
            CopyPath = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(FullPath));
            // A failed clipboard copy goes to the error dialog instead of faulting the command.
            CopyPath.ThrownExceptions.Subscribe(dialogService.ShowError);

            var directory = System.IO.Path.GetDirectoryName(FullPath);
            // Observable.Return fixes the can-execute value at construction, so a folder created
            // or deleted later does not change whether OpenLocation is enabled.
            var directoryExists = Observable.Return(fileService.DirectoryExisits(directory));
            OpenLocation = ReactiveCommand.Create(() => fileService.OpenFolderLocation(directory), directoryExists);
            OpenLocation.ThrownExceptions.Subscribe(dialogService.ShowError);

            // Open is enabled only if the change entry reported the file as existing when this
            // view model was built.
            var entryExists = Observable.Return(changeEntry.Exists);
            Open = ReactiveCommand.Create(OpenFile, entryExists);
            Open.ThrownExceptions.Subscribe(dialogService.ShowError);
        }

        public string Path { get; }

        public string FullPath { get; }

        public GitChangeKind ChangeStatus { get; }

        public ReactiveCommand<Unit, Unit> CopyPath { get; }

        public ReactiveCommand<Unit, Unit> OpenLocation { get; }

        public ReactiveCommand<Unit, Unit> Open { get; }

        private void OpenFile()
        {
            var runbook = DeserializeRunbook();
            var documentModel = _viewModelFactory.CreateRunbookViewModel(runbook);
            // Adding the commit's string form to the title keeps this document apart from the same
            // runbook opened at another commit.
            documentModel.DisplayName = $"{runbook.Name} ({_commit})";
            _documentManager.Open(documentModel);
        }

        private IRunbook DeserializeRunbook()
        {
            // Content comes from the commit as stored, not from the file at FullPath, so local
            // edits on disk do not affect what opens.
            var content = _teamService.ReadFileContent(_commit, Path);
            return _runbookSerializer.DeserializeFromBlob(content, Path);
        }
    }
}
