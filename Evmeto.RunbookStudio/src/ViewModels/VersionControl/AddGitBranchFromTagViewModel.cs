/*
 * Creates a git branch whose start point is the commit of a chosen tag. The constructor binds
 * every branch from the branch service and the tags from the tag service, sorted by name, into
 * collections updated on the main thread scheduler. An optional starting tag is preselected. The
 * validator needs a non-empty branch name that no bound branch already uses, ignoring case, and a
 * selected tag. On save, the new branch goes into Branch.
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
    public class AddGitBranchFromTagViewModel : SaveDialogWindowBase, IAddGitBranchFromTagViewModel
    {
        private static readonly AddGitBranchFromTagValidator Validator = new AddGitBranchFromTagValidator();
        private readonly IDisposable _cleanUp;
        private readonly ReadOnlyObservableCollection<GitTag> _localTags;
        private readonly ReadOnlyObservableCollection<GitBranch> _allBranches;
        private readonly IGitBranchService _branchService;

        private string _branchName;
        private GitTag _selectedTag;
        private GitBranch _branch;

        public AddGitBranchFromTagViewModel(IMessageService messagService, IGitBranchService branchService,
            IGitTagsService tagService, GitTag gitTag = null) : base(messagService)
        {
            _branchService = Ensure.Any.IsNotNull(branchService, nameof(branchService));
            // The tag service is only checked and used to build the subscription below, so no
            // field keeps it.
            Ensure.Any.IsNotNull(tagService, nameof(tagService));
            var branchesSubscription = branchService.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _allBranches)
                .Subscribe();

            var tagsSubscription = tagService.Connect()
                .Sort(SortExpressionComparer<GitTag>.Ascending(tag => tag.FriendlyName))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _localTags)
                .Subscribe();

            // The preset selection raises no PropertyChanged. A null gitTag leaves nothing
            // selected, so the NotNull rule fails until the user picks a tag.
            using (SuppressChangeNotifications())
            {
                SelectedTag = gitTag;
            }

            _cleanUp = new CompositeDisposable(
                tagsSubscription,
                branchesSubscription);
        }

        public string BranchName
        {
            get => _branchName;
            set => this.RaiseAndSetIfChanged(ref _branchName, value);
        }

        public ReadOnlyObservableCollection<GitBranch> AllBranches => _allBranches;

        public ReadOnlyObservableCollection<GitTag> LocalTags => _localTags;

        public GitBranch Branch
        {
            get => _branch;
            // Unlike Tag in the tag dialog, setting Branch raises a change notification so
            // bindings see the created branch.
            private set => this.RaiseAndSetIfChanged(ref _branch, value);
        }

        public GitTag SelectedTag
        {
            get => _selectedTag;
            set => this.RaiseAndSetIfChanged(ref _selectedTag, value);
        }

        protected override Task<bool?> DoSave()
        {
            // SelectedTag is non-null here only because the validator's NotNull rule must pass
            // before saving.
            Branch = _branchService.CreateBranch(BranchName, SelectedTag.CommitId);
            return Task.FromResult((bool?)true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Subscriptions are released only on explicit disposal; the base class is called in
            // both cases.
            if (disposing)
            {
                _cleanUp.Dispose();
            }

            base.Dispose(disposing);
        }

        private class AddGitBranchFromTagValidator : AbstractValidator<AddGitBranchFromTagViewModel>
        {
            public AddGitBranchFromTagValidator()
            {
                RuleFor(x => x.BranchName).NotEmpty().WithMessage("You must specify a name for the branch.");
                // The name is checked against the full branch list from Connect(), not a
                // local-only subset. A name that differs only in case, such as "Feature" against
                // "feature", is rejected. Empty names are left to the NotEmpty rule.
                RuleFor(x => x).Must(x => !x.AllBranches.Any(branch => branch.FriendlyName.Equals(x.BranchName, StringComparison.OrdinalIgnoreCase)))
                    .When(x => x.BranchName.IsNotNullOrEmpty()).OverridePropertyName("BranchName")
                    .WithMessage("You must specify a unique name for the branch.");
                RuleFor(x => x.SelectedTag).NotNull().WithMessage("You must select the tag from which to branch from.");
            }
        }
    }
}
