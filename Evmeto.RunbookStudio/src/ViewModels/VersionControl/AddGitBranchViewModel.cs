/*
 * A dialog view model that creates a new Git branch starting from an existing local branch. The
 * constructor binds the service's local branches, sorted by friendly name, into Branches on the UI
 * thread. After every change to that list it sets BranchFrom back to the branch passed in. The
 * DoValidate override checks that a name is given, that a source branch is chosen and that the
 * name is not already in Branches. The DoSave override asks the branch service to create the
 * branch at the source branch's tip and keeps the result in NewBranch.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using DynamicData;
    using DynamicData.Binding;
    using EnsureThat;
    using FluentValidation;
    using FluentValidation.Results;
    using Evmeto.RunbookStudio.Interfaces;
    using Evmeto.RunbookStudio.Models.Team;
    using Evmeto.RunbookStudio.VersionControl;
    using ReactiveUI;
    using ReactiveUI.Wpf;

    using static Evmeto.RunbookStudio.Common.Extensions.StringExtensions;

    public sealed class AddGitBranchViewModel : SaveDialogWindowBase, IAddGitBranchViewModel
    {
        /// <summary>
        /// One static validator serves every instance, because its rules read nothing except the
        /// view model they are given.
        /// </summary>
        private static readonly AddGitBranchValidator Validator = new AddGitBranchValidator();

        #region Fields

        private readonly ReadOnlyObservableCollection<GitBranch> _branches;
        private readonly IGitBranchService _branchService;
        private GitBranch _branchFrom;
        private string _branchName;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        #endregion Fields

        #region Constructors

        public AddGitBranchViewModel(GitBranch branch, Interfaces.IMessageService messagService, IGitBranchService branchService)
            : base(messagService)
        {
            _branchService = Ensure.Any.IsNotNull(branchService, nameof(branchService));

            // Each change set first updates _branches through Bind and then runs the Subscribe
            // callback, so BranchFrom is set after the list that holds it has changed.
            _branchService.Local
                .Connect(null, true)
                .Sort(SortExpressionComparer<GitBranch>.Ascending(x => x.FriendlyName))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _branches)
                .Subscribe(_ =>
                {
                    // This runs on the main thread after every change set. Any branch the user
                    // picked is therefore replaced by the constructor's branch whenever the local
                    // branch list changes. A null branch leaves BranchFrom null, and the NotNull
                    // rule then fails.
                    BranchFrom = branch;
                })
                .DisposeWith(_cleanUp);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The validator reads this list to reject a name that is already taken.
        /// </summary>
        public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

        public GitBranch BranchFrom
        {
            get => _branchFrom;
            set => this.RaiseAndSetIfChanged(ref _branchFrom, value);
        }

        public string BranchName
        {
            get => _branchName;
            set => this.RaiseAndSetIfChanged(ref _branchName, value);
        }

        public GitBranch NewBranch { get; private set; }

        #endregion Properties

        #region Protected members

        protected override System.Threading.Tasks.Task<bool?> DoSave()
        {
            // Tip is read without a null check, so BranchFrom must be non-null here. The
            // validator's NotNull rule is the only check in this class that enforces it.
            NewBranch = _branchService.CreateBranch(BranchName, BranchFrom.Tip);

            // The task is already complete, and the result is always true.
            return System.Threading.Tasks.Task.FromResult<bool?>(true);
        }

        protected override async System.Threading.Tasks.Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the subscription stops the service's branch stream from updating _branches
            // or BranchFrom.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        #endregion Protected members

        private class AddGitBranchValidator : AbstractValidator<AddGitBranchViewModel>
        {
            #region Constructors

            public AddGitBranchValidator()
            {
                RuleFor(x => x.BranchName)
                    .NotEmpty().WithMessage("You must specify a name for the new branch.");

                RuleFor(x => x.BranchFrom)
                    .NotNull().WithMessage("You must select a branch from which to branch from.");

                // This rule targets the whole view model because it needs both Branches and
                // BranchName. AddFailure names "BranchName" so the message is attached to that
                // field. For example, if "feature/login" is already listed, entering
                // "feature/login" fails.
                RuleFor(x => x)
                    .Custom((viewModel, context) =>
                    {
                        if (viewModel.Branches.Any(branch => branch.FriendlyName.EqualsIgnoreCase(viewModel.BranchName)))
                        {
                            context.AddFailure("BranchName", "You must specify a unique name for the new branch.");
                        }
                    });
            }

            #endregion Constructors
        }
    }
}
