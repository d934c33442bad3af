/*
 * Drives a commit-history dialog through two DynamicData pipelines. Local, non-detached branches
 * feed a branch list sorted by name. Choosing a branch reloads a source list of commits from the
 * team service, which is sorted, wrapped in summary view models and bound for display. Every
 * change to the branch list resets the selection to the head branch, or else the first branch, and
 * that reloads the commits. Every change to the commit list selects its first, newest commit, and
 * each selected commit gets a freshly created details view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using GitBranch = Evmeto.RunbookStudio.Models.Team.GitBranch;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    /// <summary>
    /// Dialog that lists a branch's commits newest first and shows the selected commit's details;
    /// each commit's summary runs its own commands, Revert included.
    /// </summary>
    public sealed class GitHistoryViewModel : DialogWindowBase
    {
        private readonly ReadOnlyObservableCollection<IGitCommitSummaryViewModel> _commits;
        /// <summary>
        /// The only source the commit pipeline reads; RefreshCommits replaces its whole contents on
        /// each branch change.
        /// </summary>
        private readonly SourceList<GitCommit> _allCommits;
        private readonly ReadOnlyObservableCollection<GitBranch> _branches;
        private readonly ITeamService _teamService;
        private readonly IDisposable _cleanUp;
        private IGitCommitDetailsViewModel _commitDetails;
        private IGitCommitSummaryViewModel _selectedCommit;
        private GitBranch _selectedBranch;

        public GitHistoryViewModel(
            Interfaces.IMessageService messageService,
            ITeamService teamService, IViewModelFactory viewModelFactory) : base(messageService)
        {
            _allCommits = new SourceList<GitCommit>();
            _teamService = Ensure.That(teamService, nameof(teamService)).IsNotNull().Value;
            Ensure.That(viewModelFactory, nameof(viewModelFactory)).IsNotNull();

            // After any change to the local branches, SelectedBranch is reset, which in turn
            // triggers RefreshCommits through the SelectedBranch subscription.
            var branches = _teamService.Branches.Local.Connect(branch => !branch.IsDetached)
                                       .Sort(SortExpressionComparer<GitBranch>.Ascending(x => x.FriendlyName))
                                       .ObserveOn(RxApp.MainThreadScheduler)
                                       .Bind(out _branches)
                                       .Subscribe(_ => SelectedBranch = Branches.FirstOrDefault(x => x.IsHead) ?? Branches.First());

            // Sorting descending by CommittedOn puts the newest commit at index 0. DisposeMany
            // disposes each summary view model when it leaves the list, e.g. when RefreshCommits
            // clears it. ToCollection emits the whole sorted set after each change, so the first
            // item, or null for an empty list, becomes the selection.
            var commits = _allCommits.Connect()
                                     .Sort(SortExpressionComparer<GitCommit>.Descending(x => x.CommittedOn))
                                     .Transform(viewModelFactory.CreateGitCommitSummaryViewModel)
                                     .ObserveOn(RxApp.MainThreadScheduler)
                                     .Bind(out _commits)
                                     .DisposeMany()
                                     .ToCollection()
                                     .Subscribe(x => SelectedCommit = x.FirstOrDefault());

            // A null branch is filtered out, so clearing the selection keeps the previously listed
            // commits.
            this.WhenAnyValue(x => x.SelectedBranch).WhereNotNull().Subscribe(_ => RefreshCommits());

            // When the selected commit changes, show the details
            this.WhenAnyValue(x => x.SelectedCommit)
                .WhereNotNull()
                .Select(x => viewModelFactory.CreateGitCommitDetailsViewModel(x.Commit))
                .BindTo(this, x => x.CommitDetails);

            // The details subscription is not held here, so only the source list,
            // branch and commit pipelines are disposed.
            _cleanUp = new CompositeDisposable(_allCommits, branches, commits);
        }

        public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

        public IGitCommitDetailsViewModel CommitDetails
        {
            get => _commitDetails;
            private set => this.RaiseAndSetIfChanged(ref _commitDetails, value);
        }

        public ReadOnlyObservableCollection<IGitCommitSummaryViewModel> Commits => _commits;

        public GitBranch SelectedBranch
        {
            get => _selectedBranch;
            set => this.RaiseAndSetIfChanged(ref _selectedBranch, value);
        }

        public IGitCommitSummaryViewModel SelectedCommit
        {
            get => _selectedCommit;
            set => _selectedCommit = this.RaiseAndSetIfChanged(ref _selectedCommit, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// On a VersionControlException the message is shown and an empty sequence returned, so the
        /// commit list empties and SelectedCommit becomes null; CommitDetails keeps its last value
        /// because nulls never reach the details pipeline.
        /// </summary>
        private IEnumerable<GitCommit> ListCommitsForSelectedBranch()
        {
            try
            {
                return _teamService.ListCommits(SelectedBranch);
            }
            catch (VersionControlException ex)
            {
                ShowError(ex.Message);
                return Enumerable.Empty<GitCommit>();
            }
        }

        private void RefreshCommits()
        {
            var commits = ListCommitsForSelectedBranch();
            // Edit applies the clear and add as one change set, so the pipeline emits once and the
            // selection moves straight to the new newest commit.
            _allCommits.Edit(updater =>
            {
                updater.Clear();
                updater.AddRange(commits);
            });
        }
    }
}
