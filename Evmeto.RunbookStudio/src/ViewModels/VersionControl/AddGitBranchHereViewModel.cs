/*
 * Creates a new branch at a fixed commit given as sha1, after checking the name. The constructor
 * subscribes to the service's local branches, sorts them by name and binds them into Branches on
 * the main thread scheduler. The subscription is added to a CompositeDisposable that Dispose
 * releases. The validator rejects an empty name and any name already used by a local branch,
 * ignoring case.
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
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class AddGitBranchHereViewModel : SaveDialogWindowBase, IAddGitBranchHereViewModel
    {
        private static readonly AddGitBranchHereValidator ValidatorInstance = new AddGitBranchHereValidator();

        private readonly ReadOnlyObservableCollection<GitBranch> _branches;
        /// <summary>
        /// Used both to feed Branches and to create the branch on save.
        /// </summary>
        private readonly IGitBranchService _branchSerice;

        private string _branchName;
        /// <summary>
        /// Initialized at declaration so the constructor can add the subscription to it with
        /// DisposeWith.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public AddGitBranchHereViewModel(string sha1, IMessageService messagService, IGitBranchService branchService)
            : base(messagService)
        {
            // Rejects an empty string as well as null, because the branch is created at this
            // commit.
            Sha1 = Ensure.String.IsNotNullOrEmpty(sha1, nameof(sha1));
            _branchSerice = Ensure.Any.IsNotNull(branchService, nameof(branchService));

            _branchSerice.Local
                .Connect()
                .Sort(SortExpressionComparer<GitBranch>.Ascending(x => x.FriendlyName))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _branches)
                .Subscribe()
                .DisposeWith(_cleanUp);
        }

        public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

        public string Sha1 { get; }

        public string BranchName
        {
            get => _branchName;
            set => this.RaiseAndSetIfChanged(ref _branchName, value);
        }

        public GitBranch Branch
        {
            get;
            private set;
        }

        protected override Task<bool?> DoSave()
        {
            // Branch raises no change notification, so readers must fetch it after the save
            // completes.
            Branch = _branchSerice.CreateBranch(BranchName, Sha1);
            return Task.FromResult((bool?)true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await ValidatorInstance.ValidateAsync(this);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        private class AddGitBranchHereValidator : AbstractValidator<AddGitBranchHereViewModel>
        {
            public AddGitBranchHereValidator()
            {
                RuleFor(x => x.BranchName).NotEmpty().WithMessage("You must specify a name for the new branch.");
                // The uniqueness check runs even for an empty name. A null name matches no branch,
                // so only the NotEmpty failure appears. Only local branches are compared.
                // AddFailure records the message under BranchName so it shows against that field.
                RuleFor(x => x).Custom((viewModel, context) =>
                {
                    if (viewModel.Branches.Any(x => x.FriendlyName.Equals(viewModel.BranchName, StringComparison.OrdinalIgnoreCase)))
                    {
                        context.AddFailure("BranchName", "You must specify a unique name for the new branch.");
                    }
                });
            }
        }
    }
}
