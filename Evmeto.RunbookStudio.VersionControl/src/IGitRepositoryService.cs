/*
 * Tracks GitRepository entries in a string-keyed IObservableCache that callers can read or
 * observe. Lookup takes a path, and RemoveUnpinnedRepositories removes entries in bulk.
 */
using System;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using NLog;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitRepositoryService : IDisposable
    {
        void AddOrUpdate(GitRepository repository);

        void Remove(GitRepository repository);

        void RemoveUnpinnedRepositories();

        /// <summary>
        /// Gets a cached indexed list of repository entries
        /// </summary>
        IObservableCache<GitRepository, string> AllRepositories { get; }

        Optional<GitRepository> Lookup(string path);
    }
}
