/*
 * Mirrors the remotes of the active repository into a cache keyed by remote name, and OnUpdate
 * refreshes it on the one-second interval passed to the base. Rename, Remove and AddOrUpdate
 * change the repository only through Client. The cache shows their effects after the next refresh.
 */
using System;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using System.Linq;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public sealed class GitRemoteService : GitUpdateServiceBase<GitRemote>, IGitRemoteService
    {
        public GitRemoteService(ITeamService teamService, IGitClient client)
            : base(TimeSpan.FromSeconds(1), teamService, client)
        {
        }

        public void Rename(GitRemote remote, string newName)
        {
            Ensure.Any.IsNotNull(remote, nameof(remote));

            Client.RenameRemote(ActiveRepository, remote.Name, newName);
        }

        public void Remove(GitRemote remote)
        {
            Client.RemoveRemote(ActiveRepository, remote);
        }

        public void AddOrUpdate(GitRemote remote)
        {
            Ensure.Any.IsNotNull(remote, nameof(remote));

            // If a cached remote has the same name, its URL is updated; otherwise a new remote is
            // created. The choice depends on how current the cache is.
            var target = Lookup(remote.Name);

            if (target.HasValue)
            {
                Client.UpdateRemote(ActiveRepository, remote, remote.Url);
                return;
            }

            Client.CreateRemote(ActiveRepository, remote.Name, remote.Url);
        }

        protected override Func<GitRemote, string> KeySelector() => remote => remote.Name;

        protected override void OnUpdate(ISourceCache<GitRemote, string> cache)
        {
            try
            {
                var repo = ActiveRepository;

                if (repo == null)
                {
                    cache.Clear();
                    return;
                }

                var remotes = Client.ListRemotes(repo);

                // Cached remotes that GitRemote.Comparer does not find in the repository's list
                // are removed before any adds or updates.
                var removables = cache.Items.Except(remotes, GitRemote.Comparer).ToList();

                cache.Remove(removables);

                foreach (var remote in remotes)
                {
                    var match = cache.Lookup(remote.Name);

                    // If nothing has changed, leave the item alone to save UI updates
                    if (match.HasValue && remote.IsEquivalentTo(match.Value))
                    {
                        continue;
                    }

                    cache.AddOrUpdate(remote);
                }
            }
            catch (VersionControlException ex)
            {
                // On failure the cache keeps any edits made before the exception.
                LogWarning("Failed to retrieve remotes from Git repository. " + ex.Message);
            }
        }
    }
}
