/*
 * Exposes the Git stashes of the active repository as a cache keyed by canonical name and forwards
 * apply, pop, drop and create requests to the Git client. The base class is given a one-second
 * interval and calls OnUpdate, which brings the cache in line with the client's stash list.
 * Overloads taking a GitStash turn its canonical name into a numeric index before delegating to
 * the int overloads.
 */
using System;
using System.Linq;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitStashService : GitUpdateServiceBase<GitStash>, IGitStashService
{
    public GitStashService(ITeamService teamService, IGitClient gitClient)
        : base(TimeSpan.FromSeconds(1), teamService, gitClient)
    {
    }

    public void Apply(int index)
    {
        var result = Client.ApplyStash(TeamService.ActiveRepository, index);
        HandleApplyStashResult(result);
    }

    public void Apply(GitStash stash)
    {
        EnsureThat.Ensure.Any.IsNotNull(stash, nameof(stash));

        var index = ParseIndex(stash);
        Apply(index);
    }

    public GitStash Create(string message = null)
    {
        return Client.AddStash(ActiveRepository, ActiveProfile, message);
    }

    public void Drop(int index)
    {
        Client.DropStash(ActiveRepository, index);
    }

    public void Drop(GitStash stash)
    {
        EnsureThat.Ensure.Any.IsNotNull(stash, nameof(stash));

        var index = ParseIndex(stash);
        Drop(index);
    }

    public Optional<GitStash> Lookup(int index)
    {
        // Escaped braces give the canonical form; index 3 becomes "stash@{3}", which matches the
        // cache key.
        var name = $"stash@{{{index}}}";
        return Lookup(name);
    }

    public void Pop(int index)
    {
        var result = Client.PopStash(ActiveRepository, index);
        HandleApplyStashResult(result);
    }

    public void Pop(GitStash stash)
    {
        EnsureThat.Ensure.Any.IsNotNull(stash, nameof(stash));

        var index = ParseIndex(stash);
        Pop(index);
    }

    protected override Func<GitStash, string> KeySelector()
    {
        return stash => stash.CanonicalName;
    }

    protected override void OnUpdate(ISourceCache<GitStash, string> cache)
    {
        try
        {
            // Without an active repository the cache is emptied instead of left holding another
            // repository's stashes.
            if (ActiveRepository == null)
            {
                cache.Clear();
                return;
            }

            var actual = Client.ListStashes(ActiveRepository);

            // Cached stashes that the client no longer lists, compared by canonical name, are
            // removed.
            var removed = cache.Items
                .Except(actual, GitStash.CanonicalNameComparer)
                .ToList();

            cache.Remove(removed);

            // Only new or changed stashes are written, so unchanged entries raise no update in the
            // cache.
            foreach (var changed in actual)
            {
                var existing = cache.Lookup(changed.CanonicalName);
                if (!existing.HasValue || !changed.IsEquivalentTo(existing.Value))
                {
                    cache.AddOrUpdate(changed);
                }
            }
        }
        catch (VersionControlException ex)
        {
            // A failed listing leaves the cache as it was until the next update.
            LogWarning("Failed to refresh Git stashes. " + ex.Message);
        }
    }

    private static void HandleApplyStashResult(GitApplyStashStatus status)
    {
        // Only these three statuses throw; any other status returns, so Apply and Pop finish
        // normally.
        switch (status)
        {
            case GitApplyStashStatus.UncommittedChanges:
                throw new ApplyStashException("Cannot apply stash when anything is staged. Stash, commit or unstage your chantes first.");
            case GitApplyStashStatus.Conflicts:
                throw new ApplyStashException("Conflicts prevent the stash from being applied.");
            case GitApplyStashStatus.NotFound:
                throw new ApplyStashException("The stash was not found.");
        }
    }

    private static int ParseIndex(GitStash stash)
    {
        // The pattern is anchored, so only a name like "stash@{2}" yields 2; any other form, or
        // digits too large for an int, gives -1, which the callers pass to the client unchanged.
        var matches = stash.CanonicalName.Matches(@"^stash@\{(\d+)\}$");
        if (matches.Count != 1 || matches[0].Groups.Count != 2)
        {
            return -1;
        }

        return int.TryParse(matches[0].Groups[1].Value, out var index) ? index : - 1;
    }
}
