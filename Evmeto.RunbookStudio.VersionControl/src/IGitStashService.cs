/*
 * No member takes a GitRepository, so the stash target comes from the implementing instance.
 * Apply, Drop and Pop each accept either an int index or a GitStash, and Lookup returns an
 * Optional.
 */
using System;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitStashService : IDisposable
    {
        int ItemCount { get; }

        void Apply(int index);

        void Apply(GitStash stash);

        IObservable<IChangeSet<GitStash, string>> Connect(Func<GitStash, bool> predicate = null);

        GitStash Create(string message = null);

        void Drop(int index);

        void Drop(GitStash stash);

        Optional<GitStash> Lookup(int index);

        void Pop(int index);

        void Pop(GitStash stash);
    }
}
