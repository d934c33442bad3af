/*
 * Lets the user pick an Azure DevOps repository and a destination folder to clone it into. The
 * base class's BindRepositories fills a read-only bound list of repositories, watches the
 * Repository selection and returns a subscription. That subscription is kept and disposed together
 * with the view model. Validation requires both a destination and a selected repository.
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
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromAzureViewModel : CloneRepositoryBaseViewModel
    {
        private static readonly CloneFromAzureValidator Validator = new CloneFromAzureValidator();
        /// <summary>
        /// Assigned through the out parameter of BindRepositories; after that it is only read.
        /// </summary>
        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        /// <summary>
        /// The subscription returned by BindRepositories; disposing it stops the list from
        /// updating.
        /// </summary>
        private readonly IDisposable _cleanUp;

        private GitRemoteRepository _repository;

        public CloneFromAzureViewModel(
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService)
            : base(dialogService, fileService, messageService, teamService)
        {
            // The host's repositories are loaded once, when the dialog opens; the selected one is
            // cloned from its HTTPS address.
            _cleanUp = BindRepositories(GitProvider.AzureDevOps, this.WhenAnyValue(x => x.Repository), out _repositories);
        }

        /// <summary>
        /// Exposes the live bound collection as IEnumerable, so consumers can read it but cannot
        /// add or remove items.
        /// </summary>
        public IEnumerable<GitRemoteRepository> Repositories => _repositories;

        public GitRemoteRepository Repository
        {
            get => _repository;
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Ends the repository binding that was set up in the constructor.
            _cleanUp.Dispose();
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            return await Validator.ValidateAsync(this);
        }

        private sealed class CloneFromAzureValidator : AbstractValidator<CloneFromAzureViewModel>
        {
            public CloneFromAzureValidator()
            {
                RuleFor(x => x.Destination).NotEmpty().WithMessage("You must specify a location to clone the repository into.");
                // For a reference type, NotEmpty fails on null, so this rule passes only once a
                // repository is selected.
                RuleFor(x => x.Repository).NotEmpty().WithMessage("You must select a respository to clone.");
            }
        }
    }
}
