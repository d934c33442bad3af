/*
 * Details of one commit: the id, committer, email, date and short message as display strings, plus
 * an observable list of change entries.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitCommitDetailsViewModel : IReactiveObject
    {
        string CommitId { get; }
        string CommittedBy { get; }
        string CommitterEmail { get; }
        string CommitedOn { get; }
        string ShortMessage { get; }
        ReadOnlyObservableCollection<IGitChangeEntryViewModel> Changes { get; }
        /// <summary>
        /// Gives a total change count alongside separate counts for added, modified, renamed and
        /// removed entries.
        /// </summary>
        int ChangeCount { get; }
        int AddedCount { get; }
        int ModifiedCount { get; }
        int RenamedCount { get; }
        int RemovedCount { get; }
    }
}
