/*
 * Builds the commit panel: a sorted list of row view models for pending non-conflicted file
 * changes, a count of all changes, a count of selected rows, a three-state select-all flag, commit
 * help text and visibility. One published stream of status entries that are not Unaltered feeds
 * both the row list and the change count. The selected count comes from the rows' IsSelected flags
 * and drives AllSelected and CommitHelp. Commit stages the selected relative paths, then either
 * amends or opens the commit dialog. DiscardAll discards everything and reloads tracked documents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class FileChangesViewModel : GroupViewModel, IFileChangesViewModel
    {
        private readonly ObservableAsPropertyHelper<int> _changeCount;
        private readonly ReadOnlyObservableCollection<IFileChangeViewModel> _changedFiles;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ObservableAsPropertyHelper<string> _commitHelp;
        private readonly IDialogService _dialogService;
        private readonly ObservableAsPropertyHelper<bool> _isDetachedHead;
        private readonly ObservableAsPropertyHelper<bool> _isLicensed;
        private readonly ObservableAsPropertyHelper<bool> _isMerged;
        private readonly ILicenseService _licenseService;
        private readonly ObservableAsPropertyHelper<GitBranch> _head;
        private readonly ObservableAsPropertyHelper<int> _selectedCount;
        private readonly ITeamService _teamService;
        private readonly IDocumentManager _documentManager;
        private bool _isAmending;
        /// <summary>
        /// The null state means the selection is partial; see OnSelectedCountChanged.
        /// </summary>
        private bool? _allSelected = false;
        
        public bool? AllSelected
        {
            get => _allSelected;
            set => this.RaiseAndSetIfChanged(ref _allSelected, value);
        }

        public FileChangesViewModel(IDialogService dialogService,
            IDocumentManager documentManager, 
            ILicenseService licenseService,
            IMessageService messageService, 
            ITeamService teamService,
            IViewModelFactory viewModelFactory) : base(messageService)
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Icon = Glyphs.CommitLarge;

            _head = this.WhenAnyValue(x => x._teamService.Branches.Head)
                .ToProperty(this, x => x.Head)
                .DisposeWith(_cleanUp);

            _isDetachedHead = this.WhenAnyValue(x => x._teamService.Branches.Head.IsDetached)
                .ToProperty(this, x => x.IsDetachedHead, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // Publish shares one upstream subscription between the row pipeline and the count
            // pipeline. Nothing flows until Connect is called below, after both have subscribed,
            // so neither misses the initial change sets.
            IConnectableObservable<IChangeSet<FileStatusEntry, string>> sharedChanges = _teamService
                .Changes
                .Connect(x => x.Status != GitFileStatus.Unaltered)
                .Publish();

            // Conflicted entries are dropped, and each remaining entry becomes a row from the
            // factory, sorted by relative path. The sort resets once a batch exceeds 100 changes,
            // and the bound collection resets once a batch exceeds 25. ObserveOn before Bind makes
            // the collection change on the UI thread. DisposeMany disposes rows as they are
            // removed.
            sharedChanges
                .Filter(x => x.Status != GitFileStatus.Conflicted)
                .Transform<IFileChangeViewModel, FileStatusEntry, string>(viewModelFactory.CreateFileStatusViewModel)
                .Sort(SortExpressionComparer<IFileChangeViewModel>.Ascending(x => x.RelativePath), SortOptimisations.None, 100)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _changedFiles, 25)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Counts the shared set before the Conflicted filter, so ChangeCount includes
            // conflicted entries that ChangedFiles omits.
            sharedChanges
               .ForAggregation()
               .Count()
               .ToProperty(this, x => x.ChangeCount, out _changeCount, scheduler: RxApp.MainThreadScheduler)
               .DisposeWith(_cleanUp);

            sharedChanges.Connect().DisposeWith(_cleanUp);

            // Created before _selectedCount because the selection pipeline buffers on its
            // IsExecuting.
            SelectAll = ReactiveCommand.Create(OnSelectAll);

            // AutoRefresh re-filters a row when its IsSelected changes. BufferIf holds those
            // changes while SelectAll runs, so toggling 40 rows produces one recount after the
            // command finishes instead of 40.
            _selectedCount = ChangedFiles.ToObservableChangeSet()
                .AutoRefresh(x => x.IsSelected)
                .BufferIf(SelectAll.IsExecuting)
                .Filter(x => x.IsSelected)
                .ForAggregation()
                .Count()
                .ToProperty(this, x => x.SelectedCount, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            this.WhenAnyValue(x => x._teamService.Changes.IsFullyMerged)
                .ToProperty(this, x => x.IsMerged, out _isMerged, scheduler: RxApp.MainThreadScheduler);

            // Keeps the three-state AllSelected flag in step with every selection change.
            this.WhenAnyValue(x => x.SelectedCount)
                .Subscribe(OnSelectedCountChanged);

            // Any license status other than the starter version counts as licensed.
            this.WhenAnyValue(x => x._licenseService.AppLicenseStatus)
                .Select(x => !x.IsStarterVersion)
                .ToProperty(this, x => x.IsLicensed, out _isLicensed)
                .DisposeWith(_cleanUp);

            // The panel is shown only when the app is licensed and the changes are fully merged.
            this.WhenAnyValue(x => x.IsLicensed, x => x.IsMerged, (isLicensed, isMerged) => isLicensed && isMerged)
                .BindTo(this, x => x.IsVisible)
                .DisposeWith(_cleanUp);

            // Either input triggers a rebuild; BuildCommitHelp reads the current property values
            // itself.
            this.WhenAnyValue(x => x.SelectedCount, x => x.IsAmending)
                .Select(_ => BuildCommitHelp())
                .ToProperty(this, x => x.CommitHelp, out _commitHelp, scheduler: RxApp.MainThreadScheduler);

            // For example, 3 changes gives the header "Changes (3)".
            this.WhenAnyValue(x => x.ChangeCount)
                .Select(x => $"Changes ({x})")
                .BindTo(this, x => x.DisplayName);

            IObservable<bool> hasBranchObservable = this.WhenAnyValue(x => x.Head)
                .SelectNotNull();

            // This depends on the total ChangeCount through SelectNotZero, not on the selection,
            // so DiscardAll is enabled whenever any change exists and a head branch is present.
            IObservable<bool> hasChangesSelectedObservable = this.WhenAnyValue(x => x.ChangeCount)
                .SelectNotZero();

            DiscardAll = ReactiveCommand.CreateFromTask(OnDiscardAll,
                hasChangesSelectedObservable.CombineLatest(hasBranchObservable, (x, y) => x && y));

            // Commit needs at least one selected row as well as a head branch.
            IObservable<bool> canCommitObservable = this.WhenAnyValue(x => x.SelectedCount)
                .Select(x => x != 0);

            Commit = ReactiveCommand.Create(OnCommit, canCommitObservable.CombineLatest(hasBranchObservable, (x, y) => x && y));
        }

        public GitBranch Head => _head.Value;

        public string CommitHelp => _commitHelp.Value;

        public ReactiveCommand<Unit, Unit> DiscardAll { get;  }

        public bool IsDetachedHead => _isDetachedHead.Value;

        public bool IsLicensed => _isLicensed.Value;

        public bool IsMerged => _isMerged.Value;

        public ReactiveCommand<Unit, Unit> SelectAll { get; }

        public int ChangeCount => _changeCount.Value;

        public ReadOnlyObservableCollection<IFileChangeViewModel> ChangedFiles => _changedFiles;

        public ReactiveCommand<Unit, Unit> Commit { get; }

        public bool IsAmending
        {
            get => _isAmending;
            set => this.RaiseAndSetIfChanged(ref _isAmending, value);
        }

        public int SelectedCount => _selectedCount.Value;

        /// <summary>
        /// The shared subscriptions in _cleanUp are released only on an explicit dispose, not on a
        /// finalizer pass.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The checks run in order of precedence: an empty selection first, then amend mode, then a
        /// count-based message. For example, 3 selected and not amending gives "Commit changes to 3
        /// files".
        /// </summary>
        private string BuildCommitHelp()
        {
            if (SelectedCount == 0)
            {
                return "Select files to commit";
            }

            if (IsAmending)
            {
                return "Amend previous commit";
            }

            return SelectedCount == 1
                ? "Commit changes to 1 file"
                : $"Commit changes to {SelectedCount} files";
        }

        /// <summary>
        /// With no last commit it returns and leaves IsAmending set. Otherwise it commits again
        /// with the previous commit's message and a true flag, then clears IsAmending only on
        /// success. A RunbookStudioException is shown; other exceptions propagate to the caller.
        /// </summary>
        private void OnAmend()
        {
            try
            {
                GitCommit commit = _teamService.Changes.GetLastCommit().ValueOrDefault();

                if (commit == null)
                {
                    return;
                }

                _teamService.Changes.Commit(commit.Message, true);
                IsAmending = false;
            }
            catch (RunbookStudioException e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Selected paths are collected in the list's sorted order and staged before either branch,
        /// so both the amend path and the commit dialog work on the staged set.
        /// </summary>
        private void OnCommit()
        {
            List<string> selectedFiles = ChangedFiles
                 .Where(x => x.IsSelected)
                 .Select(x => x.RelativePath)
                 .ToList();

            _teamService.Changes.Stage(selectedFiles);

            if (IsAmending)
            {
                OnAmend();
                return;
            }

            _dialogService.ShowCommitChangesDialog();
        }

        /// <summary>
        /// After discarding, all tracked documents are reloaded so open editors match the restored
        /// files.
        /// </summary>
        private async Task OnDiscardAll()
        {
            if (ShowYesOrNo("Are you sure you want to discard all changes?") == MessageBoxResult.No)
            {
                return;
            }

            _teamService.Changes.DiscardAllChanges();
            await _documentManager.ReloadAllTrackedDocumentsAsync();
        }

        /// <summary>
        /// If no row is selected, every row becomes selected; otherwise every row is cleared. For
        /// example, 2 of 5 selected clears all 5. With an empty list, All returns true and the loop
        /// does nothing.
        /// </summary>
        private void OnSelectAll()
        {
            bool allNotSelected = ChangedFiles.All(x => x.IsSelected == false);

            foreach (IFileChangeViewModel changedFilesViewModel in ChangedFiles)
            {
                changedFilesViewModel.IsSelected = allNotSelected;
            }
        }

        /// <summary>
        /// The count is compared with ChangeCount. With 5 changes, 5 selected gives true, 0 gives
        /// false and 3 gives null, shown as the partial state.
        /// </summary>
        private void OnSelectedCountChanged(int value)
        {
            if (value == ChangeCount)
            {
                AllSelected = true;
            }
            else if (value == 0)
            {
                AllSelected = false;
            }
            else
            {
                AllSelected = null;
            }
        }
    }
}
