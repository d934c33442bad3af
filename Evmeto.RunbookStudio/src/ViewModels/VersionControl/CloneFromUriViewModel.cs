/*
 * Clones from an address the user types instead of from a listed repository. The typed Source text
 * is parsed into the base SourceUri, from which the base derives the local folder name. When the
 * base Clone runs, the nested validator rejects the request unless Destination is set and Source
 * parses as an absolute URI.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromUriViewModel : CloneRepositoryBaseViewModel
    {
        /// <summary>
        /// One instance serves every view model of this type; it holds only the rules built in its
        /// constructor.
        /// </summary>
        private static readonly CloneFromUriValidator Validator = new CloneFromUriValidator();

        /// <summary>
        /// Raw text as typed; it can be null, relative or malformed until validation checks it.
        /// </summary>
        private string _source;

        public CloneFromUriViewModel(
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService) : base(dialogService, fileService, messageService, teamService)
        {
            // Source is parsed unthrottled, so a clone right after typing uses the typed address;
            // FullPath is still throttled by the base. Text that is not an absolute URI sets
            // SourceUri to null, and that leaves FullPath empty.
            this.WhenAnyValue(x => x.Source)
                .Select(x =>
                        Uri.TryCreate(x, UriKind.Absolute, out var uri)
                            ? uri
                            : null)
                .BindTo(this, x => x.SourceUri);
        }

        public string Source
        {
            get => _source;
            set => this.RaiseAndSetIfChanged(ref _source, value);
        }

        protected override async Task<ValidationResult> ValidateAsync() => await Validator.ValidateAsync(this);
        
        private sealed class CloneFromUriValidator : AbstractValidator<CloneFromUriViewModel>
        {
            public CloneFromUriValidator()
            {
                // Fails when Destination is null, empty or whitespace.
                RuleFor(x => x.Destination)
                    .NotEmpty()
                    .WithMessage("You must specify a location to clone the repository into.");
                // Uses the same absolute-URI test as the constructor's parse, so text that passes
                // here is text that also yields a non-null SourceUri.
                RuleFor(x => x.Source)
                    .Must(x => Uri.TryCreate(x, UriKind.Absolute, out var _))
                    .WithMessage("You must specify a valid URI from which to clone the repository.");
            }
        }
    }
}
