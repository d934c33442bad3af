/*
 * A disposable dialog that exposes the resulting Git branch through Branch.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IAddGitBranchFromTagViewModel : IDialogViewModel, IDisposable
    {
        GitBranch Branch { get; }
    }
}
