/*
 * Keeps a reactive cache of the active repository's Git branches, keyed by canonical name, and
 * passes branch commands to the Git client. OnUpdate fills the cache it is handed by comparing the
 * client's branch list with the current items. The constructor shares the cache's change stream
 * among Local, Remote and Head, and connects it only after all three are subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public sealed class GitBranchService : GitUpdateServiceBase<GitBranch>, IGitBranchService
    {
        private readonly CompositeDisposable _cleanUp;

        private GitBranch _head;

        public GitBranchService(ITeamService teamService, IGitClient client) : base(TimeSpan.FromSeconds(1), teamService, client)
        {
            // Publish shares one subscription among the three consumers below; nothing flows until
            // shared.Connect() runs at the end of the constructor, so none of them misses the
            // first change sets.
            var shared = Connect().Publish();
            Local = shared.Filter(branch => !branch.IsRemote).AsObservableCache();
            Remote = shared.Filter(branch => branch.IsRemote).AsObservableCache();

            // ToCollection supplies the whole list on every change, so Head is re-evaluated each
            // time and becomes null when no branch has IsHead set.
            var headSubscription = shared
                .ToCollection()
                .Select(branches => branches.FirstOrDefault(branch => branch.IsHead))
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, x => x.Head);

            // Disposing this group disconnects the published stream along with both caches and the
            // Head binding.
            _cleanUp = new CompositeDisposable(Local, Remote, headSubscription, shared.Connect());
        }

        public GitBranch this[string name]
        {
            get
            {
                Ensure.String.IsNotNullOrEmpty(name, nameof(name));
                // Matches friendly names case-insensitively and yields null on no match, unlike
                // Lookup(string), which compares canonical or friendly names ordinally and returns
                // an Optional.
                return Lookup(x => x.FriendlyName.Equals(name, StringComparison.OrdinalIgnoreCase)).ValueOrDefault();
            }
        }

        public IObservableCache<GitBranch, string> Remote { get; }

        public IObservableCache<GitBranch, string> Local { get; }

        public override Optional<GitBranch> Lookup(string name)
        {
            return Lookup(branch => branch.CanonicalName.Equals(name, StringComparison.Ordinal) ||
                                    branch.FriendlyName.Equals(name, StringComparison.Ordinal));
        }

        public GitBranch Head
        {
            get => _head;
            private set => this.RaiseAndSetIfChanged(ref _head, value);
        }

        public GitHistoryDivergence CalculateDivergence(GitBranch first, GitBranch second)
        {
            Ensure.Any.IsNotNull(first, nameof(first));
            Ensure.Any.IsNotNull(second, nameof(second));
            return Client.CalculateDivergence(ActiveRepository, first, second);
        }

        public GitBranch Checkout(GitBranch branch)
        {
            Ensure.Any.IsNotNull(branch, "branch");
            // Checking out the branch that is already head skips the client and returns the same
            // instance.
            return !branch.IsHead ? Client.Checkout(ActiveRepository, branch) : branch;
        }

        public GitBranch CreateBranch(string branchName)
        {
            Ensure.String.IsNotNullOrEmpty(branchName, nameof(branchName));
            return Client.CreateBranch(ActiveRepository, branchName);
        }

        public GitBranch CreateBranch(string branchName, string commitId)
        {
            Ensure.String.IsNotNullOrEmpty(branchName, nameof(branchName));
            Ensure.Any.IsNotNull(commitId, nameof(commitId));
            return Client.CreateBranch(ActiveRepository, branchName, commitId);
        }

        public void Delete(GitBranch branch)
        {
            Ensure.Any.IsNotNull(branch, "branch");
            if (branch.IsRemote)
            {
                // Deleting a remote branch needs the credentials found for the branch; when there
                // are none, null is passed to the client.
                var profile = GetCredentials(branch).ValueOrDefault();
                Client.RemoveRemoteBranch(ActiveRepository, branch, profile);
            }
            else
            {
                Client.RemoveBranch(ActiveRepository, branch);
            }
        }

        public GitBranch Rename(GitBranch branch, string newName)
        {
            Ensure.Any.IsNotNull(branch, "branch");
            Ensure.String.IsNotNullOrEmpty(newName, nameof(newName));
            return Client.RenameBranch(ActiveRepository, branch, newName);
        }

        public GitBranch SetUpstreamBranch(GitRemote remote, GitBranch branch, string remoteBranchName)
        {
            Ensure.Any.IsNotNull(branch, "branch");
            Ensure.Any.IsNotNull(remote, "remote");
            Ensure.String.IsNotNullOrEmpty(remoteBranchName, nameof(remoteBranchName));
            return Client.SetUpstreamBranch(ActiveRepository, remote, branch, remoteBranchName);
        }

        protected override Func<GitBranch, string> KeySelector()
        {
            // OnUpdate relies on this key when it looks up each listed branch by CanonicalName.
            return branch => branch.CanonicalName;
        }

        protected override void OnUpdate(ISourceCache<GitBranch, string> cache)
        {
            try
            {
                // Without an active repository the cache is emptied, and Local, Remote and Head
                // follow it.
                if (ActiveRepository is null)
                {
                    cache.Clear();
                    return;
                }

                var latest = Client.ListBranches(ActiveRepository);
                // Cached branches that GitBranch.Comparer cannot find in the new list are removed
                // before the list is merged in.
                var obsolete = cache.Items
                    .Except(latest, GitBranch.Comparer)
                    .ToList();

                cache.Remove(obsolete);

                foreach (var branch in latest)
                {
                    // Remote HEAD entries, whose friendly name is the remote name plus "/HEAD"
                    // (for example "origin/HEAD"), are never added.
                    if (branch.FriendlyName.Equals(branch.RemoteName + "/HEAD", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    var existingBranch = cache.Lookup(branch.CanonicalName);
                    // Only new branches, or ones that IsEquivalentTo rejects, are written, so
                    // subscribers get no update for unchanged branches.
                    if (!existingBranch.HasValue || !existingBranch.Value.IsEquivalentTo(branch))
                    {
                        cache.AddOrUpdate(branch); // Add or update in case the branch has moved
                    }
                }
            }
            catch (VersionControlException ex)
            {
                // ListBranches is the only client call and comes before any edit, so its
                // VersionControlException leaves the cache unchanged and is only logged.
                LogWarning("Failed to refresh Git branches. " + ex.Message);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // This class's own subscriptions are released before the base class disposes its
                // state.
                _cleanUp?.Dispose();
            }

            base.Dispose(isDisposing);
        }
    }
}
