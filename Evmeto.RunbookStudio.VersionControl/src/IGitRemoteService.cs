/*
 * Keeps string-keyed GitRemote entries with add, update, remove, rename and name lookup. Connect
 * streams the changes, while ItemCount and ListItems read the current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitRemoteService
    {
        void Remove(GitRemote remote);

        void AddOrUpdate(GitRemote remote);

        IObservable<IChangeSet<GitRemote, string>> Connect(Func<GitRemote, bool> predicate = null);

        Optional<GitRemote> Lookup(string name);

        int ItemCount { get; }

        IEnumerable<GitRemote> ListItems();

        void Rename(GitRemote remote, string newName);
    }
}
