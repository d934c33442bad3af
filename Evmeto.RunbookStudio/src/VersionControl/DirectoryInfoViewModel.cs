/*
 * Presents one working-copy directory in a tree view. Each child node of the DynamicData tree
 * becomes a child view model through the factory and is kept in a cache, and a sorted copy
 * (directories first, then by name) is bound on the UI thread as Children. Copy and move ask
 * before replacing existing files, while rename and delete go to the file service and show any
 * RunbookStudioException to the user. After adding a runbook or folder, it watches the cache for
 * that path so the new item is selected or edited once its view model appears. ActiveItem,
 * IsEditing and Edit forward to the parent, so the whole tree shares one selection and edit state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.VersionControl
{
    public sealed class DirectoryInfoViewModel
        : FileSystemInfoViewModel, IWorkingDirectoryViewModel
    {
        private readonly ReadOnlyObservableCollection<IFileSystemInfoViewModel> _children;
        private readonly IObservableCache<IFileSystemInfoViewModel, string> _cache;
        /// <summary>
        /// Each SerialDisposable holds at most one pending watch, and assigning a new one disposes
        /// the previous one, so only the latest requested path gets auto-edited or auto-selected.
        /// </summary>
        private readonly SerialDisposable _autoEdit;
        private readonly SerialDisposable _autosSelect;
        private readonly ITeamService _teamService;
        private readonly IDialogService _dialogService;
        private readonly IDisposable _cleanUp;

        public DirectoryInfoViewModel(
            Node<GitFileSystemInfo, string> node,
            IWorkingDirectoryViewModel parent,
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
            : base(node, parent, fileService, messageService)
        {
            _autoEdit = new SerialDisposable();
            _autosSelect = new SerialDisposable();

            Ensure.That(fileService, nameof(fileService)).IsNotNull();
            Ensure.That(viewModelFactory, nameof(viewModelFactory)).IsNotNull();
            _dialogService = Ensure.That(dialogService, nameof(dialogService)).IsNotNull().Value;
            _teamService = Ensure.That(teamService, nameof(teamService)).IsNotNull().Value;
            IsDirectory = true;
            IsDropTarget = true;
            IsDraggable = true;

            AddRunbook = ReactiveCommand.Create(OnAddRunbook);
            AddRunbook.ThrownExceptions.Subscribe(ShowError);

            AddFolder = ReactiveCommand.Create(OnAddFolder);
            AddFolder.ThrownExceptions.Subscribe(ShowError);

            // Child view models are built once per child node as it enters the source set, keyed
            // by the node key, and this cache is the one that SelectWhenLoaded and EditWhenLoaded
            // watch.
            _cache = node.Children
                .Connect()
                .Transform(childNode => viewModelFactory.CreateFileSystemInfoViewModel(childNode, this))
                .AsObservableCache();

            // Publish makes the sort pipeline and anything else share one subscription to the
            // cache; nothing flows until shared.Connect() runs in the constructor's last line,
            // after the binding is in place.
            var shared = _cache.Connect()
                .Publish();

            // Descending on IsDirectory puts true before false, so a folder "b" sorts above a file
            // "a.ps1". DisposeMany disposes each child view model when it leaves the cache or when
            // the pipeline is disposed.
            var autoCleanUp = shared.Sort(
                    SortExpressionComparer<IFileSystemInfoViewModel>.Descending(x => x.IsDirectory)
                        .ThenByAscending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe();

            _cleanUp = new CompositeDisposable(_cache, _autoEdit, _autosSelect, autoCleanUp, shared.Connect());
        }

        public IFileSystemInfoViewModel ActiveItem
        {
            get => Parent.ActiveItem;
            set => Parent.ActiveItem = value;
        }

        public bool IsEditing
        {
            get => Parent.IsEditing;
            set => Parent.IsEditing = value;
        }

        public ReactiveCommand<Unit, Unit> AddRunbook { get; }

        public ReactiveCommand<Unit, Unit> AddFolder { get; }

        public override System.Collections.Generic.IEnumerable<ITreeNodeViewModel> Children => _children;

        public override void Copy(string destination)
        {
            if (!IsCopyOrMoveAllowed(destination)) return;

            using (ShowBusyCursor())
            {
                FileService.CopyDirectory(FullPath, destination, true);
            }
        }

        public override void Move(string destination)
        {
            if (!IsCopyOrMoveAllowed(destination)) return;

            using (ShowBusyCursor())
            {
                FileService.MoveDirectory(FullPath, destination, true);
            }
        }

        /// <summary>
        /// Refuses a copy onto this directory's own path, compared without case. Otherwise it
        /// counts destination files that already exist: zero proceeds, one names that file, and
        /// more give a count. Any answer but Yes cancels.
        /// </summary>
        private bool IsCopyOrMoveAllowed(string destination)
        {
            if (destination.Equals(FullPath, StringComparison.OrdinalIgnoreCase)) return false;

            var duplicates = FindDuplicates(destination);

            switch (duplicates.Count)
            {
                case 0:
                    return true;
                case 1:
                    var message =
                        $@"The destination already has a file named '{duplicates.First()}'. Do you want to replace the file in the destination?'";
                    return ShowYesOrNo(message) == System.Windows.MessageBoxResult.Yes;
                default:
                    var multipleMessage = $"The destination has {duplicates.Count} files with the same name. Do you want to replace the files in the destination?";
                    return ShowYesOrNo(multipleMessage) == System.Windows.MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Builds the destination path of every file this copy or move would write. For
        /// subdirectory children, each file found recursively is re-rooted by joining its path
        /// relative to FullPath onto the destination. File children use only their name. The
        /// HashSet drops repeats, and only files that already exist are returned, so existing
        /// directories never count.
        /// </summary>
        private System.Collections.Generic.ICollection<string> FindDuplicates(string destination)
        {
            var destinationFiles = new System.Collections.Generic.HashSet<string>();

            foreach (var viewModel in _children)
            {
                switch (viewModel)
                {
                    case DirectoryInfoViewModel directoryInfoViewModel:
                        var files = FileService.GetAllFiles(directoryInfoViewModel.FullPath, null, true);

                        foreach (var path in files)
                        {
                            var relativePath = path.GetRelativePath(FullPath);
                            var destinationFile = System.IO.Path.Combine(destination, relativePath);
                            destinationFiles.Add(destinationFile);
                        }

                        break;

                    case FileInfoViewModel fileInfoViewModel:
                        var destinationPath = System.IO.Path.Combine(destination, fileInfoViewModel.Name);
                        destinationFiles.Add(destinationPath);
                        break;
                }
            }

            return destinationFiles
                .Where(x => FileService.FileExists(x))
                .ToList();
        }

        protected override void OnRenamed()
        {
            // The comparison is ordinal, so a rename that only changes letter case still goes
            // through.
            if (FileSysteminfo.Name.Equals(Name, StringComparison.Ordinal)) return;
            if (!Name.IsValidFileName())
            {
                Name = FileSysteminfo.Name;
                return;
            }

            try
            {
                var path = System.IO.Path.Combine(DirectoryName, Name);
                // The selection watch is registered before the rename, so it is waiting when the
                // renamed entry shows up in the parent's cache.
                Parent.SelectWhenLoaded(path);
                FileService.RenameDirectory(FullPath, Name);
            }
            catch (RunbookStudioException e)
            {
                // On failure the edited name is put back to the name on disk before the error is
                // shown.
                Name = FileSysteminfo.Name;
                ShowError(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }

        private void OnAddRunbook()
        {
            // With no active profile the dialog gets a null team name.
            var activeTeamName = _teamService.ActiveProfile?.Name;
            var newPath = _dialogService.ShowAddRunbookDialog(FullPath, activeTeamName);
            // A dialog that returns no path leaves the tree unchanged.
            if (!newPath.HasValue) return;

            IsExpanded = true;
            SelectWhenLoaded(newPath.Value);
        }

        private void OnAddFolder()
        {
            // The folder starts from "NewFolder" under this directory, made unique by the file
            // service, and is put into edit mode once its view model is added to the cache.
            var directoryName = FileService.GetUniqueDirectoryName(System.IO.Path.Combine(FullPath, "NewFolder"));
            FileService.CreateDirectory(directoryName);
            EditWhenLoaded(directoryName);
        }

        public void SelectWhenLoaded(string path)
        {
            // Take(1) ends the watch after the first change for that key, and the selection is set
            // on the main thread.
            _autosSelect.Disposable = _cache.Watch(path)
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => ActiveItem = x.Current);
        }

        public void Edit(IFileSystemInfoViewModel viewModel)
        {
            Parent.Edit(viewModel);
        }


        protected override void OnDelete()
        {
            try
            {
                var message = $"Are you sure you want to delete '{Name}' and its content?";

                // Only an explicit No aborts; after the delete, edit mode is cleared.
                if (ShowYesOrNo(message) == System.Windows.MessageBoxResult.No) return;

                FileService.DeleteDirectory(FullPath, true);
                IsEditing = false;
            }
            catch (RunbookStudioException e)
            {
                ShowError(e.Message);
            }
        }

        private void EditWhenLoaded(string path)
        {
            // Unlike SelectWhenLoaded, this watch does not end after one match. It reacts only to
            // Add changes and stays live until the next EditWhenLoaded call or disposal.
            _autoEdit.Disposable = _cache.Watch(path)
                .Where(x => x.Reason == ChangeReason.Add)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => Parent.Edit(x.Current));
        }
    }
}
