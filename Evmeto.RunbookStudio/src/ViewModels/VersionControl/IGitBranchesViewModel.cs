namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    /// <summary>
    /// Tree node holding the local branches of the active repository, with their count.
    /// </summary>
    public interface IGitBranchesViewModel : ITreeNodeViewModel
    {
        int ChildCount { get; }
    }
}
