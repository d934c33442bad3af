/*
 * A tag dialog with an editable TagName, an IsNameUnique flag and the resulting lightweight Tag.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IAddLightweightTagViewModel : IDialogViewModel, IDisposable
    {
        bool IsNameUnique { get; }
        GitTag Tag { get; }
        string TagName { get; set; }
    }
}
