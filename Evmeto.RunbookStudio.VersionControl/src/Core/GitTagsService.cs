/*
 * Exposes the tags of the active repository as a cache keyed by canonical name, refreshed through
 * OnUpdate on the one-second interval given to the base class. Local operations call the Git
 * client directly on the caller's thread. Deleting from remotes and pushing run on the thread pool
 * via Task.Run, with credentials looked up for each remote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitTagsService : GitUpdateServiceBase<GitTag>, IGitTagsService
{
    public GitTagsService(ITeamService teamService, IGitClient client)
        : base(TimeSpan.FromSeconds(1), teamService, client)
    {
    }

    public override Optional<GitTag> Lookup(string tagName)
    {
        // Tries the canonical-name key first, then falls back to a case-insensitive match on the
        // friendly name, so either form of the name finds the tag.
        var result = base.Lookup(tagName);
        if (!result.HasValue)
        {
            return Lookup(x => x.FriendlyName.EqualsIgnoreCase(tagName));
        }

        return result;
    }

    public GitTag CreateTag(string tagName, string sha1)
    {
        // The client takes the commit before the name, the reverse of this method's parameter
        // order.
        return Client.CreateTag(ActiveRepository, sha1, tagName);
    }

    public GitTag CreateAnnotatedTag(string tagName, string message)
    {
        return Client.CreateAnnotatedTag(ActiveRepository, ActiveProfile, tagName, message);
    }

    public GitTag CreateAnnotatedTag(string sha1, string tagName, string message)
    {
        return Client.CreateAnnotatedTag(ActiveRepository, ActiveProfile, sha1, tagName, message);
    }

    public void Delete(GitTag tag)
    {
        Client.RemoveTag(ActiveRepository, tag);
    }

    public async Task DeleteFromAllRemotesAsync(GitTag tag)
    {
        await Task.Run(() =>
        {
            // Remotes are handled one after another; an exception on one stops the loop, skips the
            // remaining remotes and faults the returned task.
            foreach (var remote in TeamService.Remotes.ListItems())
            {
                // With no credentials for a remote, the default value is passed to the client.
                var credentials = GetCredentials(remote).ValueOrDefault();
                Client.RemoveTag(ActiveRepository, remote, tag, credentials);
            }
        });
    }

    public async Task DeleteFromRemoteAsync(GitRemote remote, GitTag tag)
    {
        await Task.Run(() =>
        {
            var credentials = GetCredentials(remote).ValueOrDefault();
            Client.RemoveTag(ActiveRepository, remote, tag, credentials);
        });
    }

    public async Task PushToRemoteAsync(GitRemote remote, GitTag tag)
    {
        await Task.Run(() =>
        {
            var credentials = GetCredentials(remote).ValueOrDefault();
            Client.Push(ActiveRepository, remote, tag, credentials);
        });
    }

    protected override Func<GitTag, string> KeySelector()
    {
        return tag => tag.CanonicalName;
    }

    protected override void OnUpdate(ISourceCache<GitTag, string> cache)
    {
        try
        {
            if (ActiveRepository == null)
            {
                cache.Clear();
                return;
            }

            var actual = Client.ListTags(ActiveRepository);

            // Same reconciliation as for stashes: drop tags no longer listed, then write only new
            // or non-equivalent ones so unchanged tags raise no cache notification.
            var removed = cache.Items
                .Except(actual, GitTag.CanonicalNameComparer)
                .ToList();

            cache.Remove(removed);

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
            LogWarning("Failed to refresh Git tags. " + ex.Message);
        }
    }
}
