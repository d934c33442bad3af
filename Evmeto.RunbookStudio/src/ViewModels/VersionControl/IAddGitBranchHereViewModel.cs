/*
 * A disposable dialog where the user edits BranchName, Sha1 is read-only and Branch exposes the
 * result.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IAddGitBranchHereViewModel : IDialogViewModel, IDisposable
    {
        GitBranch Branch { get; }
        string BranchName { get; set; }
        string Sha1 { get; }
    }
}
