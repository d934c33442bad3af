/*
 * Shows the repository's local branches under a "Local" tree node. One shared feed of non-detached
 * branches drives both a child count and a name-sorted list of branch view models bound on the UI
 * thread. The feed is published so both consumers share a single source subscription, and it is
 * connected only after both are attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class GitBranchesViewModel : TreeNodeViewModel, IGitBranchesViewModel
    {
        private readonly ReadOnlyObservableCollection<ITreeNodeViewModel> _children;
        private readonly IDialogService _dialogService;
        private readonly ITeamService _teamService;

        private readonly ObservableAsPropertyHelper<int> _count;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public GitBranchesViewModel(
            IDialogService dialogService,
            IMessageService messageService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
            : base("Local", messageService)
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            // The factory is only needed while wiring the transform below, so it is checked but
            // not stored.
            _ = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            var localBranches = _teamService
                .Branches
                .Local
                .Connect(branch => !branch.IsDetached)
                .Publish();

            _count = localBranches
                .ForAggregation()
                .Count()
                .ToProperty(this, x => x.ChildCount, false, RxApp.MainThreadScheduler);

            // DisposeMany disposes each branch view model when it leaves the list or when the
            // subscription ends.
            localBranches
                .Transform(viewModelFactory.CreateGitBranchViewModel)
                .Sort(SortExpressionComparer<ITreeNodeViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Connecting last starts the shared feed once both subscribers are attached, so
            // neither misses the initial branches, and the connection is disposed along with them.
            localBranches
                .Connect()
                .DisposeWith(_cleanUp);
        }

        public override IEnumerable<ITreeNodeViewModel> Children => _children;
        public int ChildCount => _count.Value;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }

        private void OnBranch()
        {
            // Opens the add-branch dialog and passes it the current head branch.
            var current = _teamService.Branches.Head;
            _dialogService.ShowAddBranchDialog(current);
        }
    }
}
