using System;
using System.Collections.Generic;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Git Branch service
    /// </summary>
    public interface IGitBranchService : IDisposable
    {
        /// <summary>
        /// List of observable branches filtered by predicate
        /// </summary>
        /// <param name="predicate">Filter predicate</param>
        /// <returns>Observable changeset</returns>
        IObservable<IChangeSet<GitBranch, string>> Connect(Func<GitBranch, bool> predicate = null);

        /// <summary>
        /// List of all local branches
        /// </summary>
        IObservableCache<GitBranch, string> Local { get; }

        /// <summary>
        /// List of all remote branches
        /// </summary>
        IObservableCache<GitBranch, string> Remote { get; }

        /// <summary>
        /// Find a specific branch
        /// </summary>
        /// <param name="name">Branch name to find</param>
        /// <returns>Optional branch</returns>
        Optional<GitBranch> Lookup(string name);

        /// <summary>
        /// Find a specific branch
        /// </summary>
        /// <param name="name">Branch name to find</param>
        /// <returns>Branch</returns>
        GitBranch this[string name] { get; }

        /// <summary>
        /// Head, or current branch
        /// </summary>
        GitBranch Head { get; }

        /// <summary>
        /// Checkout a specific branch
        /// </summary>
        /// <param name="branch">Branch to checkout</param>
        GitBranch Checkout(GitBranch branch);

        /// <summary>
        /// Create a new branch
        /// </summary>
        /// <param name="branchName">Name of new branch</param>
        /// <returns>New Branch</returns>
        GitBranch CreateBranch(string branchName);

        /// <summary>
        /// Create a new branch at a specific commit
        /// </summary>
        /// <param name="branchName">Branch name</param>
        /// <param name="commitId">Commit id</param>
        GitBranch CreateBranch(string branchName, string commitId);

        /// <summary>
        /// Delete a git branch
        /// </summary>
        /// <param name="branch">Branch to delete</param>
        void Delete(GitBranch branch);

        /// <summary>
        /// Rename a git branch
        /// </summary>
        /// <param name="branch">Branch to rename</param>
        /// <param name="newName">New name</param>
        GitBranch Rename(GitBranch branch, string newName);

        /// <summary>
        /// Set the upstream branch reference for a branch
        /// </summary>
        /// <param name="remote">Remote to push to</param>
        /// <param name="branch">Branch to push</param>
        /// <param name="remoteBranchName">Branch name on the remote</param>
        GitBranch SetUpstreamBranch(GitRemote remote, GitBranch branch, string remoteBranchName);

        /// <summary>
        /// Calculate divergence between two branches
        /// </summary>
        /// <param name="first">First branch</param>
        /// <param name="second">Second branch</param>
        /// <returns>History divergence</returns>
        GitHistoryDivergence CalculateDivergence(GitBranch first, GitBranch second);
    }
}
