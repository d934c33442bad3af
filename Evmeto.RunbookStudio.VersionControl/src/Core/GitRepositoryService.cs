/*
 * Keeps an observable, path-keyed set of known Git repositories in step with the object database
 * and the file system. InitializeAsync loads stored repositories, caching those whose directory
 * exists and deleting the rest from the database. AddOrUpdate and Remove write to the database
 * before they touch the cache. A one-second timer on the task pool calls Refresh, which drops
 * repositories whose folder has gone, so AllRepositories subscribers see the removal without any
 * caller acting.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using NLog;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitRepositoryService : IGitRepositoryService, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IDisposable _cleanUp;
    private readonly SourceCache<GitRepository, string> _cache;
    private readonly IFileService _fileService;
    private readonly IObjectDatabase _database;

    public GitRepositoryService(IObjectDatabase database, IFileService fileService)
    {
        _database = EnsureArg.IsNotNull(database, nameof(database));
        _fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));

        // Path is the key, so adding a repository whose path is already cached replaces the old
        // entry instead of duplicating it.
        _cache = new SourceCache<GitRepository, string>(x => x.Path);
        AllRepositories = _cache.AsObservableCache();

        // Starts ticking as soon as the service is built, so Refresh may run before
        // InitializeAsync has filled the cache; it then has nothing to check.
        var timer = Observable.Interval(TimeSpan.FromSeconds(1), RxApp.TaskpoolScheduler)
            .Do(_ => Refresh())
            .Subscribe();

        _cleanUp = new CompositeDisposable(_cache, AllRepositories, timer);
    }

    public IObservableCache<GitRepository, string> AllRepositories { get; }

    public async Task InitializeAsync()
    {
        foreach (var repository in await _database.FindAllAsync<GitRepository>())
        {
            if (_fileService.DirectoryExisits(repository.Path))
            {
                _cache.AddOrUpdate(repository);
            }
            else
            {
                _database.RemoveObject(repository);
            }
        }
    }

    public void AddOrUpdate(GitRepository repository)
    {
        EnsureArg.IsNotNull(repository, nameof(repository));

        _database.StoreObject(repository);
        _cache.AddOrUpdate(repository);
    }

    public Optional<GitRepository> Lookup(string path)
    {
        EnsureArg.IsNotNullOrEmpty(path);
        return _cache.Lookup(path);
    }

    public void Remove(GitRepository repository)
    {
        try
        {
            EnsureArg.IsNotNull(repository, nameof(repository));
            _database.RemoveObject(repository);
            // Runs only if the database removal did not throw; on a database exception the
            // repository stays cached and only a warning is logged.
            _cache.Remove(repository);
        }
        catch (RunbookStudioDatabaseException ex)
        {
            Logger.Warn("Failed to refresh repository cache. " + ex.Message);
        }
    }

    public void RemoveUnpinnedRepositories()
    {
        // Copied to a list first because Remove changes the cache while the loop runs; Refresh
        // does the same for the same reason.
        var unpinnedRepositories = _cache.Items
            .Where(x => !x.IsPinned)
            .ToList();

        foreach (var repo in unpinnedRepositories)
        {
            Remove(repo);
        }
    }

    private void Refresh()
    {
        var deadRepositories = _cache.Items
            .Where(repo => !_fileService.FolderExists(repo.Path))
            .ToList();

        foreach (var repo in deadRepositories)
        {
            Remove(repo);
        }
    }

    public void Dispose()
    {
        // Disposes the cache, the read-only view and the timer subscription, which stops the
        // periodic Refresh.
        _cleanUp.Dispose();
    }
}
