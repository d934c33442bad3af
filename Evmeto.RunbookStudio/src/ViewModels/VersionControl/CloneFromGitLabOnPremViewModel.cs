/*
 * Lets the user pick a repository from a self-managed GitLab host and a local folder to clone it
 * into. The constructor passes the provider and the stream of Repository changes to the base
 * BindRepositories, which fills the sorted list and turns each selection into SourceUri. The base
 * Clone then runs the nested validator before any clone work. The bindings stay live until
 * Dispose.
 */
using System;
using System.Collections;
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
    public sealed class CloneFromGitLabOnPremViewModel : CloneRepositoryBaseViewModel
    {
        /// <summary>
        /// One validator instance is shared by every view model of this type; it holds only the
        /// rules built in its constructor.
        /// </summary>
        private static readonly CloneFromGitLabOnPremValidator Validator = new CloneFromGitLabOnPremValidator();

        /// <summary>
        /// Filled by the base binding on the main thread and sorted by name; callers see it
        /// read-only through Repositories.
        /// </summary>
        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        /// <summary>
        /// Disposing it ends both the repository list binding and the selection-to-SourceUri
        /// binding.
        /// </summary>
        private readonly IDisposable _cleanUp;
        private GitRemoteRepository _repository;

        public CloneFromGitLabOnPremViewModel(
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService)
            : base(dialogService, fileService, messageService, teamService)
        {
            // The host's repositories are loaded once, when the dialog opens; the selected one is
            // cloned from its HTTPS address.
            _cleanUp = BindRepositories(GitProvider.GitLabSelfManaged, this.WhenAnyValue(x => x.Repository), out _repositories);
        }

        public IEnumerable<GitRemoteRepository> Repositories => _repositories;

        public GitRemoteRepository Repository
        {
            get => _repository;
            // Each change, including to null, flows through the base binding into SourceUri, which
            // in turn drives FullPath.
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Stops the two bindings created in the constructor, after the base has released its
            // own resources.
            _cleanUp.Dispose();
        }

        protected override async Task<ValidationResult> ValidateAsync() => await Validator.ValidateAsync(this);
        
        private sealed class CloneFromGitLabOnPremValidator : AbstractValidator<CloneFromGitLabOnPremViewModel>
        {
            public CloneFromGitLabOnPremValidator()
            {
                RuleFor(x => x.Destination)
                    .NotEmpty()
                    .WithMessage("You must specify a location to clone the repository into.");
                // NotEmpty on a reference type fails while nothing is selected, so Clone returns
                // null before any folder or network work.
                RuleFor(x => x.Repository)
                    .NotEmpty()
                    .WithMessage("You must select a respository to clone.");
            }
        }
    }
}
