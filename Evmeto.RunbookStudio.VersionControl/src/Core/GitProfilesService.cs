/*
 * Keeps the saved Git profiles in a cache keyed by ProfileName. The cache is loaded from the
 * object database when the service is built and written through on every change. AddOrUpdate and
 * Remove update the database before the cache, so a store that throws leaves the cache unchanged.
 * Callers read through Current, Lookup and DefaultProfile, or subscribe to changes through Watch
 * and Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public sealed class GitProfilesService : ReactiveObject, IGitProfileService
    {
        private readonly SourceCache<GitProfile, string> _cache;
        private readonly CompositeDisposable _cleanUp;
        private readonly IObjectDatabase _database;

        public GitProfilesService(IObjectDatabase database)
        {
            _database = EnsureArg.IsNotNull(database, nameof(database));

            _cache = new SourceCache<GitProfile, string>(x => x.ProfileName);

            var profiles = _database.FindAll<GitProfile>();
            _cache.AddOrUpdate(profiles);

            // The composite holds the cache, so Dispose releases it.
            _cleanUp = new CompositeDisposable(_cache);
        }

        public int Count => _cache.Count;

        /// <summary>
        /// Null when no profile has IsDefault set; if several do, the first one the cache yields is
        /// returned.
        /// </summary>
        public GitProfile DefaultProfile => _cache.Items.FirstOrDefault(x => x.IsDefault);

        public IObservable<Change<GitProfile, string>> Watch(string profileName)
        {
            Ensure.String.IsNotNullOrEmpty(profileName, nameof(profileName));

            return _cache.Watch(profileName);
        }

        public IObservable<IChangeSet<GitProfile, string>> Connect(Func<GitProfile, bool> predicate = null)
        {
            // Passing true drops empty change sets, so subscribers hear only about actual changes.
            return _cache.Connect(predicate, true);
        }

        /// <summary>
        /// A new list on each call; it does not follow later cache changes.
        /// </summary>
        public IList<GitProfile> Current => _cache.Items.ToList();

        public void AddOrUpdate(GitProfile profile)
        {
            EnsureArg.IsNotNull(profile, nameof(profile));

            _database.StoreObject(profile);

            _cache.AddOrUpdate(profile);
        }

        public DynamicData.Kernel.Optional<GitProfile> Lookup(string profileName)
        {
            EnsureArg.IsNotNullOrEmpty(profileName, nameof(profileName));

            // Matches ProfileName ignoring case, while the cache key compares it exactly, so this
            // scans all items instead of using the keyed lookup.
            return _cache.Items.FirstOrDefault(x => x.ProfileName.Equals(profileName, StringComparison.OrdinalIgnoreCase));
        }

        public DynamicData.Kernel.Optional<GitProfile> Lookup(string userName, string email)
        {
            Ensure.String.IsNotNullOrEmpty(userName, nameof(userName));
            Ensure.String.IsNotNullOrEmpty(email, nameof(email));

            // The user name is compared with invariant-culture rules and the email ordinally, both
            // ignoring case; the first profile matching both is taken.
            var profile = _cache.Items.FirstOrDefault(p =>
                p.Name.Equals(userName, StringComparison.InvariantCultureIgnoreCase)
                && p.Email.Equals(email, StringComparison.OrdinalIgnoreCase));

            return DynamicData.Kernel.Optional<GitProfile>.Create(profile);
        }

        public void Remove(GitProfile profile)
        {
            EnsureArg.IsNotNull(profile);

            _database.RemoveObject(profile);
            _cache.Remove(profile);
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
