/*
 * One changed file as a reactive object, with its full and relative paths, its Git status and a
 * selection flag.
 */
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IFileChangeViewModel : IReactiveObject
    {
        string FullPath { get; }
        bool IsSelected { get; set; }
        string RelativePath { get; }
        GitFileStatus Status { get; }
    }
}
