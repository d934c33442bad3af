/*
 * Lets the user choose a GitHub Enterprise organization, then one of its repositories, and a
 * destination folder for the clone. The organizations come from the base class, are sorted by name
 * and are bound to a read-only list. The repository list is bound through BindRepositories with a
 * filter that is rebuilt each time the selected organization changes. Both subscriptions share one
 * CompositeDisposable, which is disposed with the view model. Validation requires a destination,
 * an organization and a repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using MoreLinq;
using ReactiveUI;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using System.Reactive.Disposables;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromGitHubEnterpriseViewModel : CloneRepositoryBaseViewModel
    {
        private static readonly CloneFromGitHubEnterpriseValidator Validator = new CloneFromGitHubEnterpriseValidator();
        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        private readonly ReadOnlyObservableCollection<GitHubOrganization> _organizations;
        private readonly IDisposable _cleanUp;

        private GitHubOrganization _organization;
        private GitRemoteRepository _repository;

        public CloneFromGitHubEnterpriseViewModel(
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService)
            : base(dialogService, fileService, messageService, teamService)
        {
            // A single composite collects both pipelines so that one Dispose call ends them
            // together.
            var cleanUp = new CompositeDisposable();

            // Keeps organizations in ascending Name order and applies changes on the UI thread
            // before binding, because the view reads the bound collection.
            GetGitHubOrganizations()
                .ToObservableChangeSet()
                .Sort(SortExpressionComparer<GitHubOrganization>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _organizations)
                .Subscribe()
                .DisposeWith(cleanUp);

            // Only the repositories of the selected organization are listed; they are loaded once,
            // when the dialog opens, and the selected one is cloned from its HTTPS address.
            var filter = this.WhenAnyValue(x => x.Organization).Select(BuildRepositoryFilter);
            // Each change of Organization produces a new predicate, which is passed as the filter
            // argument alongside the Repository selection.
            BindRepositories(GitProvider.GitHubEnterprise, this.WhenAnyValue(x => x.Repository), out _repositories, filter)
                .DisposeWith(cleanUp);

            // Stored only after both subscriptions have been added, so Dispose ends both of them.
            _cleanUp = cleanUp;
        }

        public IEnumerable<GitRemoteRepository> Repositories => _repositories;

        /// <summary>
        /// The live sorted organization list, exposed as read-only.
        /// </summary>
        public IEnumerable<GitHubOrganization> Organizations => _organizations;

        public GitHubOrganization Organization
        {
            get => _organization;
            set => this.RaiseAndSetIfChanged(ref _organization, value);
        }

        public GitRemoteRepository Repository
        {
            get => _repository;
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _cleanUp.Dispose();
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            return await Validator.ValidateAsync(this);
        }

        /// <summary>
        /// The predicate keeps a repository when its Owner equals the organization's Login under an
        /// ordinal, case-sensitive comparison, so Login "Ops" and Owner "ops" do not match. With no
        /// organization selected, the null check yields false for every repository.
        /// </summary>
        private static Func<GitRemoteRepository, bool> BuildRepositoryFilter(GitHubOrganization orgainization)
        {
            return repository => orgainization?.Login.Equals(repository.Owner, StringComparison.Ordinal) ?? false;
        }

        private sealed class CloneFromGitHubEnterpriseValidator : AbstractValidator<CloneFromGitHubEnterpriseViewModel>
        {
            public CloneFromGitHubEnterpriseValidator()
            {
                RuleFor(x => x.Destination).NotEmpty().WithMessage("You must specify a location to clone the repository into.");
                // NotEmpty fails on null, so an organization must be selected.
                RuleFor(x => x.Organization).NotEmpty().WithMessage("You must select an organization.");
                RuleFor(x => x.Repository).NotEmpty().WithMessage("You must select a respository to clone.");
            }
        }
    }
}
