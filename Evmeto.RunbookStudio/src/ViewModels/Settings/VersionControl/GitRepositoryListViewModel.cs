/*
 * Lists Git repositories from the team service, grouped by recent-use status, and counts them. One
 * published connection to the repository cache feeds two pipelines: the grouped, sorted collection
 * bound to Repositories and the count behind RepositoryCount. Both attach before Connect is
 * called, so they see the same data from the start. Every subscription goes into _cleanUp, which
 * Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class GitRepositoryListViewModel
        : ReactiveObject,
            IGitRepositoryListViewModel,
            IDisposable
    {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<IGitRepositoryGroupViewModel> _repositories;
        private readonly ObservableAsPropertyHelper<int> _repositoryCount;

        public GitRepositoryListViewModel(
            IDialogService dialogService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
        {
            EnsureThat.Ensure.Any.IsNotNull(teamService, nameof(teamService));
            EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            EnsureThat.Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // An empty or null result, such as from a cancelled folder dialog, opens nothing.
            Browse = ReactiveCommand.Create(() =>
            {
                var directory = dialogService.ShowOpenFolderDialog();

                if (directory.IsNotNullOrEmpty())
                    teamService.OpenRepository(directory);
            });

            // Publish shares one upstream subscription between both pipelines; nothing flows until
            // Connect below.
            var connection = teamService.Repository.AllRepositories
                .Connect()
                .Publish();

            // Repositories are ordered pinned first, then by most recent LastOpened, and moved to
            // the UI thread before grouping and binding. Groups are then ordered by Position
            // ascending, and DisposeMany disposes group view models as they are removed.
            connection.Sort(SortExpressionComparer<GitRepository>.Descending(x => x.IsPinned)
                    .ThenByDescending(x => x.LastOpened))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Group(x => SelectStatus(x))
                .Transform(viewModelFactory.CreateGitRepositoryGroupViewModel)
                .Sort(SortExpressionComparer<IGitRepositoryGroupViewModel>.Ascending(x => x.Position))
                .Bind(out _repositories)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Counts all repositories across every status group and updates RepositoryCount on the
            // UI thread.
            connection
                .ForAggregation()
                .Count()
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.RepositoryCount, out _repositoryCount)
                .DisposeWith(_cleanUp);

            // Connecting only after both pipelines are attached keeps either of them from missing
            // the initial set of repositories.
            connection.Connect()
                .DisposeWith(_cleanUp);
        }

        public ReadOnlyObservableCollection<IGitRepositoryGroupViewModel> Repositories => _repositories;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Browse { get; }

        public int RepositoryCount => _repositoryCount.Value;

        /// <summary>
        /// A pinned repository goes to the Pinned group whatever its LastOpened; otherwise the
        /// group comes from GetRecentlyUsedStatus on LastOpened.
        /// </summary>
        private static RecentlyUsedStatus SelectStatus(GitRepository item) =>
            item.IsPinned ? RecentlyUsedStatus.Pinned : RecentlyUsedStatusExtensions.GetRecentlyUsedStatus(item.LastOpened);

        public void Dispose()
        {
            _cleanUp.Dispose();
        }
    }
}
