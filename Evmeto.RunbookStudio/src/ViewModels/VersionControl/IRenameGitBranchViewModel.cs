/*
 * A disposable dialog that exposes the branch it works on as Branch.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IRenameGitBranchViewModel : IDialogViewModel, IDisposable
    {
        GitBranch Branch { get; }
    }
}
