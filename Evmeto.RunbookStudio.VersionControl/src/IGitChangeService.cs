using System;
using System.Collections.Generic;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Git change service
    /// </summary>
    public interface IGitChangeService : IDisposable
    {
        /// <summary>
        /// Any conflicts
        /// </summary>
        bool IsFullyMerged { get; }

        /// <summary>
        /// Staged count
        /// </summary>
        int StagedCount { get; }

        /// <summary>
        /// Unstaged count
        /// </summary>
        int UnstagedCount { get; }

        /// <summary>
        /// Conflict count
        /// </summary>
        int ConflictedCount { get; }

        /// <summary>
        /// The modified files in the working directory
        /// </summary>
        /// <returns>Observable changeset</returns>
        IObservable<IChangeSet<FileStatusEntry, string>> Connect(Func<FileStatusEntry, bool> predicate = null);

        /// <summary>
        /// Commit the merged changes
        /// </summary>
        void CommitMerge();

        /// <summary>
        /// Commit all staged changes
        /// </summary>
        /// <param name="commitMessage">Summary of changes</param>
        /// <param name="isAmending">Amending changes to last commit</param>
        void Commit(string commitMessage, bool isAmending = false);

        /// <summary>
        /// Discard all the changes in the index and working directory
        /// </summary>
        void DiscardAllChanges();

        /// <summary>
        /// Discard changes to a specific file
        /// </summary>
        /// <param name="filePath">File path to discard changes to</param>
        void DiscardChanges(string filePath);

        /// <summary>
        /// Get the last commit to the repository
        /// </summary>
        /// <returns>Last commit</returns>
        Optional<GitCommit> GetLastCommit();

        /// <summary>
        /// Stage a set of files based on path
        /// </summary>
        /// <param name="files">Paths of files to stage</param>
        void Stage(ICollection<string> files);

        /// <summary>
        /// Stage an individual path
        /// </summary>
        /// <param name="path">Path to file to stage</param>
        void Stage(string path);

        /// <summary>
        /// Stage all changes in the repository
        /// </summary>
        void StageAll();

        /// <summary>
        /// Unstage all the changes on the repository
        /// </summary>
        void UnstageAll();

        /// <summary>
        /// Unstage an individual path
        /// </summary>
        /// <param name="path">Path to file to unstage</param>
        void Unstage(string path);

        /// <summary>
        /// Unstage a set of files based on path
        /// </summary>
        /// <param name="files">Paths of files to unstage</param>
        void Unstage(ICollection<string> files);

        /// <summary>
        /// Reset the current state of index and working file to match HEAD
        /// </summary>
        void HardReset();

        /// <summary>
        /// Determine if a specific path is tracked my the index
        /// </summary>
        /// <param name="filePath">Path to file to determine state for</param>
        /// <returns>True if file is tracked</returns>
        bool IsTracked(string filePath);
    }
}
