using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Root of the working-directory tree of the active repository. It owns the active item and the
    /// edit state that the folder nodes delegate to, and cuts, copies and pastes files and folders.
    /// </summary>
    public sealed class WorkingDirectoryViewModel : TreeNodeViewModel, IWorkingDirectoryViewModel
    {
        private readonly ReadOnlyObservableCollection<IFileSystemInfoViewModel> _children;
        private readonly IObservableCache<IFileSystemInfoViewModel, string> _cache;
        private readonly SerialDisposable _autoSelect = new SerialDisposable();
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly IFileService _fileService;
        private readonly ITeamService _teamService;

        private IFileSystemInfoViewModel _activeItem;
        private IFileSystemInfoViewModel _clipboardItem;
        private CutCopyMode _cutCopyMode;
        private bool _isEditing;

        public WorkingDirectoryViewModel(
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
            : base("Working Directory", messageService)
        {
            Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

            // The files of the working directory become a tree on their parent folder; only the
            // top-level nodes are held here, each folder node builds its own children.
            _cache = _teamService.Files
                .Connect()
                .TransformToTree(x => x.DirectoryName)
                .Transform(node => viewModelFactory.CreateFileSystemInfoViewModel(node, this))
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            // Folders come before files, then by name.
            _cache.Connect()
                .Sort(SortExpressionComparer<IFileSystemInfoViewModel>.Descending(x => x.IsDirectory)
                    .ThenByAscending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            // The active item is shown selected in the tree.
            this.WhenAnyValue(x => x.ActiveItem)
                .WhereNotNull()
                .Subscribe(x => x.IsSelected = true)
                .DisposeWith(_cleanUp);

            var canPaste = this.WhenAnyValue(x => x.CutCopyMode).Select(x => x != CutCopyMode.None);

            Copy = ReactiveCommand.Create(() => SetClipboard(CutCopyMode.Copy)).DisposeWith(_cleanUp);
            Cut = ReactiveCommand.Create(() => SetClipboard(CutCopyMode.Cut)).DisposeWith(_cleanUp);
            Paste = ReactiveCommand.Create(OnPaste, canPaste).DisposeWith(_cleanUp);

            Copy.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);
            Cut.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);
            Paste.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);
            _autoSelect.DisposeWith(_cleanUp);
        }

        public IFileSystemInfoViewModel ActiveItem
        {
            get => _activeItem;
            set => this.RaiseAndSetIfChanged(ref _activeItem, value);
        }

        public override IEnumerable<ITreeNodeViewModel> Children => _children;

        public ReactiveCommand<Unit, Unit> Copy { get; }

        public ReactiveCommand<Unit, Unit> Cut { get; }

        /// <summary>
        /// Whether the item on the clipboard is copied or moved by the next paste.
        /// </summary>
        public CutCopyMode CutCopyMode
        {
            get => _cutCopyMode;
            private set => this.RaiseAndSetIfChanged(ref _cutCopyMode, value);
        }

        /// <summary>
        /// The working directory of the active repository.
        /// </summary>
        public string FullPath => _teamService.ActiveRepository?.Path;

        public bool IsEditing
        {
            get => _isEditing;
            set => this.RaiseAndSetIfChanged(ref _isEditing, value);
        }

        public ReactiveCommand<Unit, Unit> Paste { get; }

        public void Edit(IFileSystemInfoViewModel viewModel)
        {
            Ensure.Any.IsNotNull(viewModel, nameof(viewModel));

            ActiveItem = viewModel;
            IsEditing = true;
        }

        /// <summary>
        /// Only the latest pending selection is kept; it fires once, on the UI thread.
        /// </summary>
        public void SelectWhenLoaded(string path)
        {
            _autoSelect.Disposable = _cache.Watch(path)
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => ActiveItem = x.Current);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }

        private void SetClipboard(CutCopyMode mode)
        {
            var item = ActiveItem;
            if (item == null) return;

            _fileService.CopyFilesToClipboard(new[] { item.FullPath });
            _clipboardItem = item;
            CutCopyMode = mode;
        }

        /// <summary>
        /// Pastes into the active folder, into the folder of the active file, or into the working
        /// directory when nothing is active. A cut item is moved once; a copied one can be pasted
        /// again.
        /// </summary>
        private void OnPaste()
        {
            var item = _clipboardItem;
            if (item == null) return;

            var target = ActiveItem;
            var folder = target == null
                ? FullPath
                : target.IsDirectory ? target.FullPath : Path.GetDirectoryName(target.FullPath);
            var destination = Path.Combine(folder, Path.GetFileName(item.FullPath));

            if (CutCopyMode == CutCopyMode.Cut)
            {
                item.Move(destination);
                _clipboardItem = null;
                CutCopyMode = CutCopyMode.None;
            }
            else
            {
                item.Copy(destination);
            }
        }
    }
}
