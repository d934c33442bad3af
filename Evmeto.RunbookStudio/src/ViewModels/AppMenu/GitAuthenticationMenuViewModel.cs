/*
 * Builds one authentication view model for each of six Git providers and owns their lifetimes. The
 * factory is called once per provider in the constructor. The resulting list is exposed through
 * Hosts and also wrapped in a CompositeDisposable, so disposing this view model disposes every
 * host view model after the base class has done its own disposal.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class GitAuthenticationMenuViewModel : RunbookStudioView, IGitHostProfilesViewModel
    {
        private readonly IDisposable _cleanUp;

        public GitAuthenticationMenuViewModel(
            IViewModelFactory viewModelFactory,
            IMessageService messageService) : base(messageService)
        {
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Hosts enumerates the providers in exactly this order, because the list is kept as it
            // is built.
            Hosts = new List<IGitAuthenticationViewModel>
            {
                viewModelFactory.CreateGitHostProfileViewModel(Evmeto.RunbookStudio.Models.Team.GitProvider.Bitbucket),
                viewModelFactory.CreateGitHostProfileViewModel(Evmeto.RunbookStudio.Models.Team.GitProvider.AzureDevOps),
                viewModelFactory.CreateGitHostProfileViewModel(Evmeto.RunbookStudio.Models.Team.GitProvider.GitHub),
                viewModelFactory.CreateGitHostProfileViewModel(Evmeto.RunbookStudio.Models.Team.GitProvider.GitHubEnterprise),
                viewModelFactory.CreateGitHostProfileViewModel(Evmeto.RunbookStudio.Models.Team.GitProvider.GitLab),
                viewModelFactory.CreateGitHostProfileViewModel(Evmeto.RunbookStudio.Models.Team.GitProvider.GitLabSelfManaged)
            };
            // This compiles only because each host view model is an IDisposable, so the whole list
            // can be disposed as one group.
            _cleanUp = new CompositeDisposable(Hosts);
        }

        public IEnumerable<IGitAuthenticationViewModel> Hosts { get; }
        #region Disposing

        protected override void Dispose(bool isDiposing)
        {
            // Base disposal runs first, and the host view models are released after it.
            base.Dispose(isDiposing);
            _cleanUp.Dispose();
        }

        #endregion
    }
}
