/*
 * Collects the files whose status is Conflicted into a sorted list of per-file conflict view
 * models and exposes counts, visibility and merge commands over that list. One published change
 * stream from the team service feeds both the list and the conflict count. The resolved count is
 * derived from the bound list by watching each item's IsResolved. The group is visible only when
 * licensed and the repository is not fully merged, and most subscriptions are gathered in one
 * disposable released on Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class MergeConflictsViewModel : GroupViewModel
    {
        private readonly ReadOnlyObservableCollection<IMergeConflictViewModel> _mergeConflicts;
        private readonly ObservableAsPropertyHelper<int> _conflictCount;
        private readonly ObservableAsPropertyHelper<int> _resolvedCount;
        private readonly ObservableAsPropertyHelper<bool> _isLicensed;
        private readonly ObservableAsPropertyHelper<bool> _isMerged;

        private readonly ILicenseService _licenseService;
        private readonly ITeamService _teamService;

        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public MergeConflictsViewModel(ILicenseService licenseService,
            IMessageService messageService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            _teamService = teamService.EnsureArgIsNotNull(nameof(teamService));
            _licenseService = licenseService.EnsureArgIsNotNull(nameof(licenseService));
            viewModelFactory.EnsureArgIsNotNull(nameof(viewModelFactory));

            Icon = Glyphs.WarningLarge;

            // Publish shares one upstream subscription between the list pipeline and the count and
            // stays cold until Connect below; that call must come after both subscribers are
            // attached, or one of them would miss the initial conflicted entries.
            var changeSet = _teamService.Changes.Connect(x => x.Status == GitFileStatus.Conflicted)
                .Publish();

            // The factory turns each entry into a conflict view model; the results are sorted by
            // RelativePath and moved to the UI thread before Bind changes the collection. An entry
            // whose status leaves Conflicted drops out of the filter, and its view model leaves
            // the list.
            changeSet
                .Transform(viewModelFactory.CreateMergeConflictViewModel)
                .Sort(SortExpressionComparer<IMergeConflictViewModel>.Ascending(x => x.RelativePath))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _mergeConflicts)
                .Subscribe()
                .DisposeWith(_cleanUp);

            changeSet
                .Count()
                .ToProperty(this, x => x.ConflictCount, out _conflictCount, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            changeSet.Connect().DisposeWith(_cleanUp);

            // AutoRefresh re-runs the filter when an item's IsResolved changes, so ResolvedCount
            // moves without items being added or removed; with 3 conflicts and 2 marked resolved
            // it reads 2.
            MergeConflicts
                .ToObservableChangeSet()
                .AutoRefresh(x => x.IsResolved)
                .Filter(x => x.IsResolved)
                .Count()
                .ToProperty(this, x => x.ResolvedCount, out _resolvedCount, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _teamService
                .WhenAnyValue(x => x.Changes.IsFullyMerged)
                .ToProperty(this, x => x.IsMerged, out _isMerged, scheduler: RxApp.MainThreadScheduler);

            _licenseService
                .WhenAnyValue(x => x.AppLicenseStatus)
                .Select(x => !x.IsStarterVersion) // Starter edition is not licensed
                .ToProperty(this, x => x.IsLicensed, out _isLicensed)
                .DisposeWith(_cleanUp);

            // For example, a licensed, not fully merged repository shows the group, while a fully
            // merged one hides it even when licensed.
            this.WhenAnyValue(x => x.IsLicensed, x => x.IsMerged, (isLicensed, isMerged) => isLicensed && !isMerged)
                .BindTo(this, x => x.IsVisible)
                .DisposeWith(_cleanUp);

            // With two conflicted entries the name reads "Merge Conflicts (2)".
            this.WhenAnyValue(x => x.ConflictCount)
                .Select(x => $"Merge Conflicts ({x})")
                .BindTo(this, x => x.DisplayName);

            AbortMerge = ReactiveCommand.Create(OnAbortMerge);
            // OnAbortMerge catches RunbookStudioException, so the command still completes and the
            // file changes pane is activated even when the reset failed.
            AbortMerge.ObserveOnMainThread()
                .Subscribe(_ => messageService.ActivateFileChangesViewPane());

            // Committing is enabled only once no entries remain in the Conflicted status;
            // ResolvedCount plays no part in this.
            var canCommitMerge = this.WhenAnyValue(x => x.ConflictCount)
                .Select(x => x == 0);

            CommitMerge = ReactiveCommand.Create(OnCommitMerge, canCommitMerge);
        }

        public bool IsMerged => _isMerged.Value;

        public ReactiveCommand<Unit, Unit> AbortMerge { get; }
        public ReactiveCommand<Unit, Unit> CommitMerge { get; }
        public int ResolvedCount => _resolvedCount.Value;
        public int ConflictCount => _conflictCount.Value;
        public bool IsLicensed => _isLicensed.Value;

        public ReadOnlyObservableCollection<IMergeConflictViewModel> MergeConflicts =>
            _mergeConflicts;

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();

            base.Dispose(disposing);
        }

        private void OnAbortMerge()
        {
            try
            {
                _teamService.Changes.HardReset();
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to abort merge. {ex.Message}");
            }
        }

        private void OnCommitMerge()
        {
            try
            {
                _teamService.Changes.CommitMerge();
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to commit merge. {ex.Message}");
            }
        }
    }
}
