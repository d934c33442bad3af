/*
 * Backs a dialog that renames a local git branch. The constructor binds the branch service's local
 * branches into Branches and copies the branch's name and tracking details. NewName starts out
 * equal to the current name. The nested validator requires NewName to be non-empty, not used by
 * any local branch (ignoring case) and a valid ref name. DoSave asks the service to rename the
 * branch and keeps the branch it returns.
 */
using System;
using System.Collections.ObjectModel;
using JetBrains.Annotations;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
  public sealed class RenameGitBranchViewModel : SaveDialogWindowBase, IRenameGitBranchViewModel
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="RenameGitBranchViewModel" /> class.</summary>
    public RenameGitBranchViewModel([NotNull] GitBranch branch,
                                     [NotNull] IMessageService messagService,
                                     [NotNull] [ItemNotNull] IGitBranchService branchService) : base(messagService)
    {
      // Both guards throw on null, so the fields used later are never null.
      _branch = Ensure.Any.IsNotNull(branch, nameof(branch));
      _branchService = Ensure.Any.IsNotNull(branchService, nameof(branchService));

      // Keeps _branches in step with the service's local branches, updating on the UI thread. The
      // subscription is held in _cleanUp.
      _branchService.Local
                    .Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _branches)
                    .Subscribe()
                    .DisposeWith(_cleanUp);

      // Snapshots taken once; they do not follow later changes to the branch.
      CurrentName = branch.FriendlyName;
      IsTracking = branch.IsTracking;
      Tracking = branch.TrackedBranchFriendlyName;
      // The branch itself is in Branches, so leaving NewName unchanged fails the uniqueness rule.
      NewName = branch.FriendlyName;
    }

    #endregion

    #region Static Fields

    /// <summary>
    /// One validator instance is shared by all dialogs.
    /// </summary>
    private static readonly RenameBranchValidator Validator = new RenameBranchValidator();

    #endregion

    #region Instance Fields

    private readonly ReadOnlyObservableCollection<GitBranch> _branches;
    private readonly IGitBranchService _branchService;
    private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
    /// <summary>
    /// Not readonly because DoSave replaces it with the branch the service returns.
    /// </summary>
    private GitBranch _branch;
    private string _newName;

    #endregion

    #region Properties

    public GitBranch Branch
    {
      get => _branch;
      private set => this.RaiseAndSetIfChanged(ref _branch, value);
    }

    /// <inheritdoc />
    public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

    /// <inheritdoc />
    public string CurrentName { get; }

    /// <inheritdoc />
    public string NewName
    {
      get => _newName;
      set => this.RaiseAndSetIfChanged(ref _newName, value);
    }

    /// <inheritdoc />
    public bool IsTracking { get; }

    /// <inheritdoc />
    public string Tracking { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Failures come back in the result rather than as exceptions.
    /// </summary>
    protected override async Task<ValidationResult> DoValidate() => await Validator.ValidateAsync(this);

    protected override Task<bool?> DoSave()
    {
      // The renamed branch returned by the service replaces Branch, so callers read the new branch
      // after saving.
      Branch = _branchService.Rename(_branch, NewName);
      return Task.FromResult<bool?>(true);
    }

    #endregion

    #region Nested Types

    private sealed class RenameBranchValidator : AbstractValidator<RenameGitBranchViewModel>
    {
      #region Constructors

      /// <summary>
      /// The name pattern rejects a leading "/", "/." or "..", "//", "@{", a double backslash,
      /// space, DEL, "~", "^", ":", "?", "*", "[" and a trailing ".lock", "/" or ".". For example
      /// "feature/login" passes, while "a..b" and "topic.lock" fail. The pattern is skipped for an
      /// empty name, so only the NotEmpty message appears then.
      /// </summary>
      public RenameBranchValidator()
      {
        // Always require the new branch name to be non-empty
        RuleFor(x => x.NewName)
          .NotEmpty()
          .WithMessage("You must provide a new name for the branch.");

        // Always require a unique branch name
        RuleFor(x => x)
          .Custom((viewModel, context) =>
          {
            // Case-insensitive: "Feature" collides with an existing "feature".
            if (viewModel.Branches.Any(branch => branch.FriendlyName.EqualsIgnoreCase(viewModel.NewName)))
            {
              // Attaching the failure to "NewName" makes it appear against that property instead
              // of the whole object.
              context.AddFailure("NewName", "You must specify a unique name for the new branch.");
            }
          });

        // Only check for valid branch name when specified
        RuleFor(x => x.NewName)
          .Matches(@"^(?!/|.*([/.]\.|//|@\{|\\\\))[^\040\177 ~^:?*\[]+(?<!\.lock|[/.])$")
          .When(x => x.NewName.IsNotNullOrEmpty())
          .WithMessage("You must provide a valid name for the new branch.");
      }

      #endregion
    }

    #endregion
  }
}
