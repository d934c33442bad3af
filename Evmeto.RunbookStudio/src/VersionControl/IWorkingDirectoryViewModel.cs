/*
 * Working-directory view model with a settable active item, an editing flag, an Edit entry point
 * and a path to select once loading finishes.
 */
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IWorkingDirectoryViewModel
    {
        bool IsEditing { get; set; }
        IFileSystemInfoViewModel ActiveItem { get; set; }

        void Edit(IFileSystemInfoViewModel viewModel);

        void SelectWhenLoaded(string path);
    }
}
