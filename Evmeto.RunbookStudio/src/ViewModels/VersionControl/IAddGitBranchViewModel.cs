/*
 * A disposable dialog that exposes the branch it produces as NewBranch.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IAddGitBranchViewModel : IDialogViewModel, IDisposable
    {
        GitBranch NewBranch { get; }
    }
}
