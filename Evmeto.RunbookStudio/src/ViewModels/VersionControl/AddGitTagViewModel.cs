/*
 * Dialog view model that collects a name for a lightweight Git tag and creates it on the commit
 * given to the constructor. The user edits TagName, and the shared FluentValidation validator
 * checks that the name is non-empty, has no whitespace and is not already known to the tags
 * service. DoSave then asks the service to create the tag at that commit and keeps the returned
 * tag in Tag.
 */
using EnsureThat;
using FluentValidation;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class AddGitTagViewModel : SaveDialogWindowBase,
                                             IAddLightweightTagViewModel
    {
        private readonly IGitTagsService _tags;
        private readonly string _sha1;
        private string _tagName;

        /// <summary>
        /// One validator instance serves every dialog, which works because each rule reads only the
        /// view model passed to ValidateAsync.
        /// </summary>
        private static readonly AddOrUpdateGitTagValidator Validator = new AddOrUpdateGitTagValidator();

        private class AddOrUpdateGitTagValidator : AbstractValidator<AddGitTagViewModel>
        {
            public AddOrUpdateGitTagValidator()
            {
                RuleFor(x => x.TagName)
                   .NotEmpty()
                   .WithMessage("You must specify a name for the tag.");

                RuleFor(x => x.TagName)
                    .Must(x => !x.ContainsWhiteSpace())
                    .WithMessage("Tag names cannot contain spaces.");

                // Uniqueness is checked only once a name is entered, so an empty name yields just
                // the NotEmpty message; the failure is filed under TagName so it shows against the
                // name field rather than the computed property.
                RuleFor(x => x.IsNameUnique)
                    .Must(x => x)
                    .When(x => x.TagName.IsNotNullOrEmpty())
                    .OverridePropertyName(nameof(TagName))
                    .WithMessage("You must specify a unique tag name.");
            }
        }

        public AddGitTagViewModel(string sha1,
                                  IMessageService messagService,
                                  IGitTagsService tags)
            : base(messagService)
        {
            _tags = Ensure.Any.IsNotNull(tags);
            _sha1 = Ensure.String.IsNotNullOrEmpty(sha1);
        }

        /// <summary>
        /// Queries the tags service on every read, so the result follows the current TagName; a
        /// lookup that finds an existing tag makes this false.
        /// </summary>
        [NotValidated]
        public bool IsNameUnique => !_tags.Lookup(TagName).HasValue;

        [NotValidated]
        public GitTag Tag { get; private set; }

        public string TagName
        {
            get => _tagName;
            set => this.RaiseAndSetIfChanged(ref _tagName, value);
        }

        protected  override Task<bool?> DoSave()
        {
            // Tag is assigned only here, so it stays null until a save runs.
            Tag = _tags.CreateTag(TagName, _sha1);
            return Task.FromResult<bool?>(true);
        }

        protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }
    }
}
