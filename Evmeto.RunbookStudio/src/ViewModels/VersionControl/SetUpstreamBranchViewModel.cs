/*
 * Backs a dialog that sets the upstream of a local branch by choosing a remote and a remote branch
 * name. The constructor subscribes to the remote service's list, sorted by name and bound into
 * Remotes on the UI thread. After each change to that list it re-selects a default remote.
 * BranchName starts from the tracked branch's name or, if nothing is tracked, the local name. The
 * validator requires both a remote and a name, DoSave passes them to the branch service and keeps
 * the branch it returns, and Dispose ends the subscription.
 */
#region Imports

using System.Collections.ObjectModel;
using JetBrains.Annotations;
using System.Linq;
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
using System;

#endregion

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
  public sealed class SetUpstreamBranchViewModel : SaveDialogWindowBase, ISetUpstreamBranchViewModel
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="SetUpstreamBranchViewModel" /> class.</summary>
    public SetUpstreamBranchViewModel([NotNull] GitBranch localBranch,
                                       [NotNull] IMessageService messagService,
                                       [NotNull] [ItemNotNull] IGitBranchService gitBranches,
                                       [NotNull] IGitRemoteService gitRemotes) : base(messagService)
    {
      // Each guard throws on null, so Branch and both services are set from here on.
      Branch = Ensure.Any.IsNotNull(localBranch, nameof(localBranch));
      _gitBranches = Ensure.Any.IsNotNull(gitBranches, nameof(gitBranches));
      _gitRemotes = Ensure.Any.IsNotNull(gitRemotes, nameof(gitRemotes));

      // The only subscription is kept in _cleanUp for Dispose.
      _cleanUp = _gitRemotes
                 .Connect()
                 .Sort(SortExpressionComparer<GitRemote>.Ascending(remote => remote.Name))
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Bind(out _remotes)
                 .Subscribe(_ =>
                 {
                   // This runs on every change to the remote list and replaces any remote the user
                   // picked. It leaves Remote null when the list is empty, or when the tracked
                   // remote's name is not in the list. A null Remote fails the NotNull rule.
                   SelectDefaultRemote();
                 });

      using (SuppressChangeNotifications())
      {
        // A tracking branch's tracked name goes through ParseBranchName; otherwise the local
        // branch's own name is used.
        BranchName = Branch.IsTracking ? Branch.TrackedBranchFriendlyName.ParseBranchName() : Branch.FriendlyName;
      }
    }

    /// <summary>
    ///   <para>
    ///     Convenience method to select the remote that matches the given branch's
    ///     <see cref="GitBranch.RemoteName" /> or the first in the list if no match
    ///     can be found.
    ///   </para>
    /// </summary>
    private void SelectDefaultRemote()
    {
      // Work out which remote (if any) to have selected
      Remote = Branch.IsTracking
                 ? Remotes.FirstOrDefault(remote => remote.Name.EqualsIgnoreCase(Branch.RemoteName))
                 : Remotes.FirstOrDefault();
    }

    #endregion

    #region Static Fields

    /// <summary>
    /// Shared by every instance.
    /// </summary>
    private static readonly SetUpstreamValidator Validator = new SetUpstreamValidator();

    #endregion

    #region Instance Fields

    /// <summary>
    /// Sorted ascending by remote name through the pipeline above.
    /// </summary>
    private readonly ReadOnlyObservableCollection<GitRemote> _remotes;
    private readonly IGitBranchService _gitBranches;
    private readonly IGitRemoteService _gitRemotes;
    private readonly IDisposable _cleanUp;
    private GitRemote _remote;
    private string _branchName;

    #endregion

    #region Properties

    /// <summary>
    /// Replaced in DoSave by the branch that SetUpstreamBranch returns.
    /// </summary>
    public GitBranch Branch { get; private set; }

    /// <inheritdoc />
    public string BranchName
    {
      get => _branchName;
      set => this.RaiseAndSetIfChanged(ref _branchName, value);
    }

    /// <inheritdoc />
    public GitRemote Remote
    {
      get => _remote;
      // Also set by SelectDefaultRemote whenever the remote list changes.
      set => this.RaiseAndSetIfChanged(ref _remote, value);
    }

    /// <inheritdoc />
    public ReadOnlyObservableCollection<GitRemote> Remotes => _remotes;

    /// <inheritdoc />
    protected override Task<bool?> DoSave()
    {
      // Remote may be null here unless validation has passed.
      Branch = _gitBranches.SetUpstreamBranch(Remote, Branch, BranchName);
      return Task.FromResult<bool?>(true);
    }

    /// <summary>
    /// Failures are returned in the result rather than thrown.
    /// </summary>
    protected override async Task<ValidationResult> DoValidate() => await Validator.ValidateAsync(this);

    #endregion

    #region Nested Types

    private class SetUpstreamValidator : AbstractValidator<SetUpstreamBranchViewModel>
    {
      #region Constructors

      public SetUpstreamValidator()
      {
        // Both rules must pass. An empty remote list or a blank name each produce their own
        // message.
        RuleFor(x => x.Remote).NotNull().WithMessage("You must select a remote.");
        RuleFor(x => x.BranchName).NotEmpty().WithMessage("You must specify a name for the remote branch.");
      }

      #endregion
    }

    #endregion

    #region Overrides

    protected override void Dispose(bool disposing)
    {
      // Stops the remote-list subscription, so SelectDefaultRemote no longer runs, before the base
      // class cleans up.
      _cleanUp.Dispose();
      base.Dispose(disposing);
    }

    #endregion
  }
}
