/*
 * Dialogs for team version-control tasks on branches, annotated tags, upstream tracking, force
 * pushes and profiles. Value-producing dialogs return a DynamicData Optional that can be empty,
 * the force-push dialog returns bool?, and the history dialog returns nothing.
 */
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Interfaces.Services
{
    public interface ITeamDialogService
    {
        DynamicData.Kernel.Optional<GitBranch> ShowAddBranchDialog();

        DynamicData.Kernel.Optional<GitTag> ShowAddAnnotatedTagDialog(GitBranch branch);

        DynamicData.Kernel.Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch);

        bool? ShowForcePushDialog(GitBranch branch);

        /// <summary>
        /// The profile argument defaults to null, so the same method serves both adding and
        /// updating.
        /// </summary>
        DynamicData.Kernel.Optional<GitProfile> ShowAddOrUpdateProfileDialog(GitProfile profile = null);

        void ShowHistoryDialog();

        DynamicData.Kernel.Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch);
    }
}
