/*
 * Keeps a keyed, observable cache of items that a derived class refreshes on a timer. The
 * constructor builds the cache at once, so an interval on the task pool scheduler starts running
 * and hands the writable source cache to OnUpdate on each tick. Callers read the resulting
 * read-only cache through Connect, ListItems and the Lookup overloads, and credentials are
 * resolved through the team service. Disposing cancels the timer token before releasing the cache.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using NLog;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public abstract class GitUpdateServiceBase<T> : ReactiveObject, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IObservableCache<T, string> _cache;
        private CancellationTokenSource _cancellationTokenSource;

        public GitProfile ActiveProfile => TeamService.ActiveProfile;

        public GitRepository ActiveRepository => TeamService.ActiveRepository;

        protected IGitClient Client { get; }

        protected ITeamService TeamService { get; }

        protected abstract Func<T, string> KeySelector();

        protected GitUpdateServiceBase(TimeSpan interval, ITeamService teamService, IGitClient gitClient)
        {
            TeamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            Client = Ensure.Any.IsNotNull(gitClient, nameof(gitClient));
            // Start calls KeySelector while the base constructor is still running, so overrides
            // must not rely on fields that the derived constructor sets.
            _cache = Start(interval).AsObservableCache();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IObservable<IChangeSet<T, string>> Connect(Func<T, bool> predicate = null)
            => _cache.Connect(predicate);

        public int ItemCount => _cache.Count;

        public IEnumerable<T> ListItems() => _cache.Items;

        public virtual Optional<T> Lookup(string key) => _cache.Lookup(key);

        /// <summary>
        /// Scans the current items in order and returns the first match, or an empty Optional if
        /// none match.
        /// </summary>
        public virtual Optional<T> Lookup(Func<T, bool> predicate) => _cache.Items.FirstOrOptional(predicate);

        public Optional<GitHostProfile> GetCredentials(GitRemote remote)
        {
            Ensure.Any.IsNotNull(remote, nameof(remote));
            return TeamService.GetCredentials(remote.Url);
        }

        public Optional<GitHostProfile> GetCredentials(GitBranch branch)
        {
            Ensure.Any.IsNotNull(branch, nameof(branch));
            var remoteName = branch.RemoteName;
            // The branch's remote name must exist in the team's remotes; if it does not, a
            // remote-not-found exception is thrown instead of returning empty credentials.
            var remote = TeamService.Remotes.Lookup(remoteName).ValueOrThrow(() => { throw TeamExceptionFactory.RemoteNotFoundException(remoteName);});

            return TeamService.GetCredentials(remote.Url);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            // Cancelling the token is what stops the interval timer, because the change-set
            // factory returns an empty disposable and disposing the cache alone would not end it.
            _cancellationTokenSource.Cancel();
            _cache?.Dispose();
        }

        protected void LogWarning(string message)
        {
            Ensure.String.IsNotNullOrEmpty(message);
            Logger.Warn(message);
        }

        private IObservable<IChangeSet<T, string>> Start(TimeSpan interval)
        {
            _cancellationTokenSource = new CancellationTokenSource();

            return ObservableChangeSet.Create<T, string>(cache =>
            {
                // The first tick comes one full interval after construction, and OnUpdate runs on
                // a task pool thread rather than the UI thread.
                Observable.Interval(interval, RxApp.TaskpoolScheduler)
                    .Do(_ => OnUpdate(cache))
                    .Subscribe(_cancellationTokenSource.Token);

                return Disposable.Empty;
            }, KeySelector());
        }

        protected abstract void OnUpdate(ISourceCache<T, string> cache);

        ~GitUpdateServiceBase()
        {
            Dispose(false);
        }
    }
}
