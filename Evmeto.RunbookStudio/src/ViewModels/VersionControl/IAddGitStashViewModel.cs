/*
 * A stash dialog that combines the save-dialog and dialog roles; Message and
 * OverrideDefaultMessage are editable, and Stash is read-only output.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IAddGitStashViewModel : ISaveDialogViewModel, IDialogViewModel, IDisposable
    {
        string Message { get; set; }
        bool OverrideDefaultMessage { get; set; }
        GitStash Stash { get; }
    }
}
