/*
 * Builds the "Repository" group node of a version-control tree. It mirrors the team service's
 * active repository and the license status into read-only reactive properties, then derives the
 * node's display name and visibility from those two values. Four child nodes are created once
 * through the view model factory: branches, remotes, tags and stashes. A working-directory view
 * model is created the same way. The children and most subscriptions go into one
 * CompositeDisposable, which is released when the node is disposed.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class ActiveRepositoryViewModel : GroupViewModel
    {
        private readonly List<ITreeNodeViewModel> _children;
        private readonly ILicenseService _licenseService;
        private readonly ITeamService _teamService;

        private readonly ObservableAsPropertyHelper<GitRepository> _activeRepository;
        private readonly ObservableAsPropertyHelper<bool> _isVersionControlSupported;

        private object _activeItem;

        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public ActiveRepositoryViewModel(ILicenseService licenseService, IMessageService messageService, ITeamService teamService, IViewModelFactory viewModelFactory)
            : base(messageService, "Repository")
        {
            // viewModelFactory is only checked and not stored, because it is used only during
            // construction.
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

            WorkingDirectory = viewModelFactory.CreateWorkingDirectoryViewModel();

            // Each child is registered with _cleanUp so it is disposed together with this node.
            // The list is never changed after construction.
            _children = new List<ITreeNodeViewModel>
            {
                viewModelFactory.CreateGitBranchesViewModel().DisposeWith(_cleanUp),
                viewModelFactory.CreateGitRemotesViewModel().DisposeWith(_cleanUp),
                viewModelFactory.CreateGitTagsViewModel().DisposeWith(_cleanUp),
                viewModelFactory.CreateGitStashesViewModel().DisposeWith(_cleanUp)
            };

            Icon = Glyphs.TeamLarge;

            // This observable re-emits whenever the team service raises change notification for
            // ActiveRepository.
            var activeRepositoryChanged = this.WhenAnyValue(x => x._teamService.ActiveRepository);

            _activeRepository = this.WhenAnyValue(x => x._teamService.ActiveRepository)
                                    .ToProperty(this, x => x.ActiveRepository)
                                    .DisposeWith(_cleanUp);

            // Starter-version licenses turn version control off. For example, IsStarterVersion
            // true gives IsVersionControlSupported false.
            _isVersionControlSupported = this.WhenAnyValue(x => x._licenseService.AppLicenseStatus)
                                             .Select(license => !license.IsStarterVersion)
                                             .ToProperty(this, x => x.IsVersionControlSupported)
                                             .DisposeWith(_cleanUp);

            // WhereNotNull skips null, so this binding never updates the name when the repository
            // is cleared.
            this.WhenAnyValue(x => x.ActiveRepository)
                .WhereNotNull()
                .Select(repository => $"Repository ({repository.Name})")
                .BindTo(this, x => x.DisplayName);

            // The node is shown only when a repository is active and the license supports version
            // control. If either is false, the node is hidden.
            this.WhenAnyValue(x => x.ActiveRepository, x => x.IsVersionControlSupported, (repository, isSupported) => repository != null && isSupported)
                .BindTo(this, x => x.IsVisible);

            // When the repository is null, this binding resets the name to plain "Repository".
            // Otherwise, a repository named "docs" gives "Repository (docs)".
            activeRepositoryChanged
                .Select(x => x == null ? "Repository" : $"Repository ({x.Name})")
                .BindTo(this, x => x.DisplayName)
                .DisposeWith(_cleanUp);
        }

        public bool IsVersionControlSupported => _isVersionControlSupported.Value;

        public GitRepository ActiveRepository => _activeRepository.Value;

        public IWorkingDirectoryViewModel WorkingDirectory { get; }

        public object ActiveItem
        {
            get => _activeItem;
            set => this.RaiseAndSetIfChanged(ref _activeItem, value);
        }

        public IEnumerable<ITreeNodeViewModel> Children => _children;

        /// <summary>
        /// Base disposal runs first, then the children and subscriptions held in _cleanUp are
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }
    }
}
