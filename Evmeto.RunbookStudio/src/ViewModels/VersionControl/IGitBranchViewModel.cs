/*
 * A Git object view model that also reports whether the branch is HEAD.
 */
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitBranchViewModel : IGitObjectViewModel
    {
        bool IsHead { get; }
    }
}
