/*
 * Collects a name and message for a new annotated tag on the commit given by sha1 and creates it
 * on save. The constructor binds the tag service's live tag list into AllTags, with updates
 * delivered on the main thread scheduler. The shared validator reads that list to reject duplicate
 * names. On save, the created tag is stored in Tag. Disposing ends the tag subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class AddAnnotatedGitTagViewModel : SaveDialogWindowBase, IAddAnnotatedGitTagHereViewModel
    {
        /// <summary>
        /// Holds the tags delivered so far, so the uniqueness rule checks against whatever has
        /// reached the main thread when validation runs.
        /// </summary>
        private readonly ReadOnlyObservableCollection<GitTag> _allTags;
        private readonly IGitTagsService _tags;
        private readonly IDisposable _cleanUp;
        private readonly string _sha1;

        private string _tagName;
        private string _message;

        public AddAnnotatedGitTagViewModel(string sha1, IMessageService messagService, IGitTagsService tags) : base(messagService)
        {
            _sha1 = Ensure.Any.IsNotNull(sha1, nameof(sha1));
            _tags = Ensure.Any.IsNotNull(tags, nameof(tags));

            var tagsSubscription = tags.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _allTags)
                .Subscribe();

            // Kept so that Dispose can end the subscription and stop updates to AllTags.
            _cleanUp = new CompositeDisposable(tagsSubscription);
        }

        public ReadOnlyObservableCollection<GitTag> AllTags => _allTags;

        public GitTag Tag
        {
            get;
            private set;
        }

        public string TagName
        {
            get => _tagName;
            set => this.RaiseAndSetIfChanged(ref _tagName, value);
        }

        public string Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        protected override Task<bool?> DoSave()
        {
            // Trusts the validator for the name and message; the returned tag is exposed through
            // Tag, which raises no change notification.
            Tag = _tags.CreateAnnotatedTag(_sha1, TagName, Message);
            return Task.FromResult((bool?)true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        /// <summary>
        /// One stateless instance is shared by every dialog, and each one passes itself in to
        /// ValidateAsync.
        /// </summary>
        private static readonly AddOrUpdateGitTagValidator Validator = new AddOrUpdateGitTagValidator();

        private class AddOrUpdateGitTagValidator : AbstractValidator<AddAnnotatedGitTagViewModel>
        {
            public AddOrUpdateGitTagValidator()
            {
                RuleFor(x => x.TagName).NotEmpty().WithMessage("You must specify a name for the tag.");
                RuleFor(x => x.TagName).Must(x => !x.ContainsWhiteSpace()).WithMessage("Tag names cannot contain spaces.");
                RuleFor(x => x.Message).NotEmpty().WithMessage("You must provide a tag message.");
                // Compares against every bound tag ignoring case, so "V1.0" fails when "v1.0"
                // exists. It is skipped for an empty name, which only the NotEmpty rule reports.
                // OverridePropertyName attaches the failure to TagName rather than to the whole
                // object.
                RuleFor(x => x).Must(x => !x.AllTags.Any(tag => tag.FriendlyName.Equals(x.TagName, StringComparison.OrdinalIgnoreCase)))
                    .When(x => x.TagName.IsNotNullOrEmpty()).OverridePropertyName("TagName")
                    .WithMessage("You must specify a unique tag name.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Runs whether or not disposing is true.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
