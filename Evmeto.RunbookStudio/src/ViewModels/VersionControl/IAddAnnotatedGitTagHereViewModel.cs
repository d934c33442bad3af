/*
 * A disposable dialog that exposes the annotated Git tag it produces through Tag.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IAddAnnotatedGitTagHereViewModel : IDialogViewModel, IDisposable
    {
        GitTag Tag { get; }
    }
}
