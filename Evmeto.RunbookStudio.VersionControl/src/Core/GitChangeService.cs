/*
 * Tracks the working-tree status of the active repository as a reactive cache of file entries
 * keyed by path, and passes staging, discard, reset and commit commands to the Git client.
 * RefreshStatus builds the cache from two subscriptions that share one lock: a change of the team
 * service's active repository clears it, and a one-second poll on the task-pool scheduler brings
 * it in line with the client's status. The cache's stream is shared once to feed the staged,
 * unstaged and conflicted counts on the main thread. Dispose cancels the token that the poll
 * checks, then releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using NLog;
using EnsureThat;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public sealed class GitChangeService : ReactiveObject, IGitChangeService
    {
        private readonly CompositeDisposable _cleanUp;
        private readonly IObservableCache<FileStatusEntry, string> _all;
        private readonly ObservableAsPropertyHelper<int> _unstagedCount;
        private readonly ObservableAsPropertyHelper<int> _stagedCount;
        private readonly ObservableAsPropertyHelper<int> _conflictedCount;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly CancellationToken _cancellationToken;
        private readonly ITeamService _teamService;
        private readonly IGitClient _gitClient;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private bool _isFullyMerged;

        public GitChangeService(ITeamService teamService, IGitClient client)
        {
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _gitClient = Ensure.Any.IsNotNull(client, nameof(client));
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;


            // Turning the change set into a cache starts RefreshStatus's subscriptions at once,
            // and every Connect call and count reads from this one cache.
            _all = RefreshStatus(RxApp.TaskpoolScheduler).AsObservableCache();

            var shared = _all.Connect().Publish();
            // Each count is the number of cached entries that pass its filter and is shown as a
            // property on the main thread; the shared stream starts only at shared.Connect().
            _stagedCount = shared.Filter(x => x.IsStaged()).Count().ToProperty(this, x => x.StagedCount, scheduler: RxApp.MainThreadScheduler);
            _unstagedCount = shared.Filter(x => x.IsUnstaged()).Count().ToProperty(this, x => x.UnstagedCount, scheduler: RxApp.MainThreadScheduler);
            _conflictedCount = shared.Filter(x => x.Status == GitFileStatus.Conflicted).Count().ToProperty(this, x => x.ConflictedCount, scheduler: RxApp.MainThreadScheduler);
            _cleanUp = new CompositeDisposable(_all, _stagedCount, _unstagedCount, shared.Connect());
        }

        public IObservable<IChangeSet<FileStatusEntry, string>> Connect(
          Func<FileStatusEntry, bool> predicate = null)
        {
            // A null predicate streams every entry; any other predicate streams only matching
            // entries and their later changes.
            return _all.Connect(predicate);
        }

        public GitProfile ActiveProfile => _teamService.ActiveProfile;

        public GitRepository ActiveRepository => _teamService.ActiveRepository;

        public int ConflictedCount => _conflictedCount.Value;

        public int StagedCount => _stagedCount.Value;

        public int UnstagedCount => _unstagedCount.Value;

        public GitProfile Profile { get; set; }

        public bool IsFullyMerged
        {
            get => _isFullyMerged;
            private set => this.RaiseAndSetIfChanged(ref _isFullyMerged, value);
        }

        public bool IsTracked(string filePath)
        {
            return _gitClient.IsTracked(ActiveRepository, filePath);
        }

        public DynamicData.Kernel.Optional<GitCommit> GetLastCommit()
        {
            return _gitClient.GetLastCommit(ActiveRepository);
        }

        public void HardReset()
        {
            _gitClient.HardReset(ActiveRepository);
        }

        public void DiscardAllChanges()
        {
            _gitClient.DiscardAllChanges(ActiveRepository);
        }

        public void DiscardChanges(string filePath)
        {
            _gitClient.DiscardChanges(ActiveRepository, filePath);
        }

        public void StageAll()
        {
            _gitClient.StageAll(ActiveRepository);
        }

        public void Stage(string path)
        {
            _gitClient.Stage(ActiveRepository, path);
        }

        public void Stage(ICollection<string> files)
        {
            _gitClient.Stage(ActiveRepository, files);
        }

        public void UnstageAll()
        {
            _gitClient.UnstageAll(ActiveRepository);
        }

        public void Unstage(string path)
        {
            _gitClient.Unstage(ActiveRepository, path);
        }

        public void Unstage(ICollection<string> files)
        {
            _gitClient.Unstage(ActiveRepository, files);
        }

        public void CommitMerge()
        {
            // A commit needs an author profile from the team service, so a missing profile throws
            // before the client is called.
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
            _gitClient.CommitMerge(ActiveRepository, profile);
        }

        public void Commit(string commitMessage, bool isAmending = false)
        {
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
            _gitClient.Commit(ActiveRepository, profile, commitMessage, isAmending);
        }

        private IObservable<IChangeSet<FileStatusEntry, string>> RefreshStatus(
          IScheduler scheduler)
        {
            return ObservableChangeSet.Create<FileStatusEntry, string>(cache =>
            {
                // A single lock for both subscriptions keeps the clear on a repository switch from
                // interleaving with a status merge.
                object gate = new object();
                // WhenAnyValue also emits the current repository when it is subscribed, so the
                // cache starts empty and IsFullyMerged starts true; each later switch empties the
                // cache before the next poll fills it.
                var repositoryChanged = this.WhenAnyValue(x => x._teamService.ActiveRepository).Synchronize(gate)
                   .Do(_ =>
                    {
                        IsFullyMerged = true;
                        cache.Clear();
                    })
                    .Subscribe();

                var refresh = Observable.Interval(TimeSpan.FromSeconds(1), scheduler)
                    .Synchronize(gate)
                    .Subscribe(_ =>
                    {
                        // A tick with no repository, or one after Dispose has cancelled the token,
                        // does nothing and leaves the cache as it was.
                        if (ActiveRepository is null || _cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        try
                        {
                            // A repository in the middle of a merge reports false here; this value
                            // is refreshed on every tick before the status is read.
                            IsFullyMerged = !_gitClient.IsMerging(ActiveRepository);
                            var statusEntries = _gitClient.RetrieveStatus(ActiveRepository);

                            cache.Edit(updater =>
                            {
                                // Entries that are not equal, under FileStatusEntry's own
                                // equality, to any new entry are dropped, and a dropped path that
                                // is still listed is added back by the loop below.
                                var obsolete = updater.Items
                                    .Except(statusEntries)
                                    .ToList();

                                updater.Remove(obsolete);

                                foreach (var status in statusEntries)
                                {
                                    var existing = updater.Lookup(status.Path).ValueOrDefault();
                                    // For a path not yet cached, existing is null, so the
                                    // comparison is true and the entry is processed.
                                    if (existing?.Status != status.Status) // does not affect anything if the status already exists
                                    {
                                        // Nonexistent, unreadable and ignored paths are kept out
                                        // of the cache; removing a path that was never cached has
                                        // no effect.
                                        if (status.Status is GitFileStatus.Nonexistent or GitFileStatus.Unreadable or GitFileStatus.Ignored)
                                        {
                                            updater.Remove(status);
                                        }
                                        else
                                        {
                                            updater.AddOrUpdate(status);
                                        }
                                    }
                                }
                            });
                        }
                        catch (VersionControlException ex)
                        {
                            // Both client calls come before the edit, so a failure ends the tick
                            // with the cache unchanged.
                            var message = "Failed to refresh Git file status cache. " + ex.Message;
                            Logger.Warn(message);
                        }
                    });
                return new CompositeDisposable(repositoryChanged, refresh);
            }, x => x.Path);
        }

        public void Dispose()
        {
            // Cancelling first makes any poll tick that runs during disposal return early instead
            // of calling the client.
            _cancellationTokenSource.Cancel();
            _cleanUp.Dispose();
        }
    }
}
