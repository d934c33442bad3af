/*
 * Lets the user pick a repository listed from the GitLab provider and a local folder to clone it
 * into. The constructor hands the provider and the Repository change stream to the base
 * BindRepositories, which fills a sorted list and maps each selection to SourceUri. The base Clone
 * validates with the nested validator and then clones. Both bindings live until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromGitLabViewModel : CloneRepositoryBaseViewModel
    {
        /// <summary>
        /// Shared by every instance of this view model; it carries no state beyond its rules.
        /// </summary>
        private static readonly CloneFromGitLabValidator Validator = new CloneFromGitLabValidator();

        /// <summary>
        /// Bound on the main thread by the base and sorted by repository name; exposed read-only as
        /// Repositories.
        /// </summary>
        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        /// <summary>
        /// A composite of the list binding and the selection binding, released together in Dispose.
        /// </summary>
        private readonly IDisposable _cleanUp;
        private GitRemoteRepository _repository;

        public CloneFromGitLabViewModel(
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService)
            : base(dialogService, fileService, messageService, teamService)
        {
            // The host's repositories are loaded once, when the dialog opens; the selected one is
            // cloned from its HTTPS address.
            _cleanUp = BindRepositories(GitProvider.GitLab, this.WhenAnyValue(x => x.Repository), out _repositories);
        }

        public IEnumerable<GitRemoteRepository> Repositories => _repositories;

        public GitRemoteRepository Repository
        {
            get => _repository;
            // Every change, null included, is mapped by the base to SourceUri, which recomputes
            // FullPath.
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Ends the list and selection bindings after the base has disposed its own resources.
            _cleanUp.Dispose();
        }

        protected override async Task<ValidationResult> ValidateAsync() => await Validator.ValidateAsync(this);
        
        private sealed class CloneFromGitLabValidator : AbstractValidator<CloneFromGitLabViewModel>
        {
            public CloneFromGitLabValidator()
            {
                RuleFor(x => x.Destination)
                    .NotEmpty()
                    .WithMessage("You must specify a location to clone the repository into.");
                // Fails while Repository is null, which stops Clone before it checks or creates
                // the destination folder.
                RuleFor(x => x.Repository)
                    .NotEmpty()
                    .WithMessage("You must select a respository to clone.");
            }
        }
    }
}
