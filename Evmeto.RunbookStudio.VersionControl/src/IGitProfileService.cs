/*
 * Holds string-keyed GitProfile entries with add, update, remove and lookup, and publishes them as
 * DynamicData change sets. Lookup also matches on user name and email, and Watch follows one
 * profile by name.
 */
using System;
using DynamicData;
using System.Collections.Generic;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitProfileService : IDisposable
    {
        int Count { get;  }

        IList<GitProfile> Current { get; }

        void AddOrUpdate(GitProfile item);

        void Remove(GitProfile profile);

        Optional<GitProfile> Lookup(string profileName);

        Optional<GitProfile> Lookup(string userName, string email);

        IObservable<IChangeSet<GitProfile, string>> Connect(Func<GitProfile, bool> predicate = null);

        IObservable<Change<GitProfile, string>> Watch(string profileName);
    }
}
