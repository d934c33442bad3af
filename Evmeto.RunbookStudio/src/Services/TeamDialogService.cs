namespace Evmeto.RunbookStudio.Services
{
    using DynamicData.Kernel;
    using EnsureThat;
    using Factories;
    using Interfaces.Services;
    using Models.Team;

    /// <summary>
    /// The version-control dialogs. They are shown through the owning dialog service, so they take
    /// the same window and result paths as every other dialog.
    /// </summary>
    public sealed class TeamDialogService : ITeamDialogService
    {
        private readonly DialogService _dialogService;
        private readonly IViewModelFactory _viewModelFactory;

        public TeamDialogService(DialogService dialogService, IViewModelFactory viewModelFactory)
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        }

        /// <summary>
        /// A new branch from the current head.
        /// </summary>
        public Optional<GitBranch> ShowAddBranchDialog()
        {
            return _dialogService.ShowAddBranchDialog(null);
        }

        /// <summary>
        /// An annotated tag on the branch's tip commit.
        /// </summary>
        public Optional<GitTag> ShowAddAnnotatedTagDialog(GitBranch branch)
        {
            Ensure.Any.IsNotNull(branch, nameof(branch));
            return _dialogService.ShowAddAnnotatedTagDialog(branch.Tip);
        }

        public Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch)
        {
            return _dialogService.ShowSetUpstreamBranchDialog(branch);
        }

        public bool? ShowForcePushDialog(GitBranch branch)
        {
            return _dialogService.ShowForcePushDialog(branch);
        }

        public Optional<GitProfile> ShowAddOrUpdateProfileDialog(GitProfile profile = null)
        {
            return _dialogService.ShowAddOrUpdateGitProfileDialog(profile);
        }

        /// <summary>
        /// The commit history of the active repository, shown modally.
        /// </summary>
        public void ShowHistoryDialog()
        {
            _dialogService.ShowDialog(_viewModelFactory.CreateGitHistoryViewModel());
        }

        public Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch)
        {
            return _dialogService.ShowRenameBranchDialog(branch);
        }
    }
}
