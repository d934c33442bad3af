/*
 * A summary row for a commit. It wraps the GitCommit and its GitProfile, shows the committer, date
 * and message as strings, tracks selection, and offers commands to copy the commit id and to
 * revert.
 */
using System.Reactive;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitCommitSummaryViewModel : IReactiveObject
    {
        GitCommit Commit { get; }
        ReactiveCommand<Unit, Unit> CopyCommitIdToClipboard { get; }
        string CommittedBy { get; }
        string CommittedOn { get; }
        bool IsSelected { get; set; }
        string Message { get; }
        GitProfile Profile { get; }
        ReactiveCommand<Unit, Unit> Revert { get; }
    }
}
