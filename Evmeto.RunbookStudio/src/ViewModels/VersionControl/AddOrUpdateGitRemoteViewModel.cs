/*
 * Backs a dialog that adds a new git remote or edits an existing one's name and URL. The
 * constructor mirrors the team service's remote list into AllRemotes and seeds Name and Url from
 * the given remote, or from a default for a new one. DoValidate runs the nested validator against
 * this instance, and DoSave writes the remote back through the team service. When an existing
 * remote gets a new name, DoSave stores it under its old name and then renames it. Dispose ends
 * the remote-list subscription.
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
  public sealed class AddOrUpdateGitRemoteViewModel : SaveDialogWindowBase
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="AddOrUpdateGitRemoteViewModel" /> class.</summary>
    public AddOrUpdateGitRemoteViewModel([NotNull] ITeamService teamService,
                                          [NotNull] IMessageService messagService,
                                          GitRemote gitRemote = null) : base(messagService)
    {
      // Ensure.Any.IsNotNull throws on a null service and otherwise returns it, so the field is
      // never null.
      _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

      // Null means "add a new remote"; DoSave and the validator both branch on this.
      Remote = gitRemote;

      // The service's remote cache is bound into _allRemotes on the UI thread, so the collection
      // only changes there. The subscription lives in _cleanUp until Dispose.
      _teamService.Remotes
                  .Connect()
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Bind(out _allRemotes)
                  .Subscribe()
                  .DisposeWith(_cleanUp);

      // The first values are set without raising property-change events.
      using (SuppressChangeNotifications())
      {
        // An edited remote keeps its name, and a new one gets the default from
        // GetDefaultRemoteName.
        Name = gitRemote?.Name ?? GetDefaultRemoteName();
        // For a new remote Url starts as null, which fails the Url rule until the user enters one.
        Url = gitRemote?.Url?.AbsoluteUri;
      }
    }

    /// <summary>
    /// With no remotes the result is "origin". With one or more it is an empty string, which the
    /// NotEmpty rule rejects until the user types a name.
    /// </summary>
    private string GetDefaultRemoteName()
    {
      // Set the default name to "origin" unless remotes already exist
      return _teamService.Remotes.ItemCount != 0 ? string.Empty : DefaultRemoteName;
    }

    #endregion

    #region Static Fields

    /// <summary>
    /// Shared by all instances; it holds no per-dialog state.
    /// </summary>
    private static readonly Validator ValidatorInstance = new Validator();
    private const string DefaultRemoteName = "origin";

    #endregion

    #region Instance Fields

    private readonly ReadOnlyObservableCollection<GitRemote> _allRemotes;
    private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
    private readonly ITeamService _teamService;
    private string _name;
    private string _url;

    #endregion

    #region Properties

    /// <summary>
    /// The unique-name rule checks against this collection.
    /// </summary>
    public ReadOnlyObservableCollection<GitRemote> AllRemotes => _allRemotes;

    public string Name
    {
      get => _name;
      set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    /// <summary>
    /// Set in DoSave for a new remote, so a second save updates the same object instead of creating
    /// another.
    /// </summary>
    public GitRemote Remote { get; private set; }

    public string Url
    {
      get => _url;
      set => this.RaiseAndSetIfChanged(ref _url, value);
    }

    #endregion

    #region Methods

    protected override Task<bool?> DoSave()
    {
      // Example: editing "origin" and typing "upstream" takes this branch. Keeping "origin" falls
      // through to the plain add/update below.
      if (Remote != null && !Remote.Name.Equals(Name, StringComparison.Ordinal))
      {
        // new Uri throws UriFormatException on a string that is not a valid absolute URI. The Url
        // rule checks the same thing with Uri.TryCreate.
        Remote.Url = new Uri(Url);

        // The name has changed so add/update as a new remote and then rename so we
        // get the required fetch/push entries in the repo config ("remote."name", "url" and "fetch")
        _teamService.Remotes.AddOrUpdate(Remote);
        _teamService.Remotes.Rename(Remote, Name);
        return Task.FromResult<bool?>(true);
      }

      // The name hasn't changed (or this is a new remote), so we add/update the entry ("remote."name", "url" and "fetch")
      Remote = Remote ?? new GitRemote(_teamService.ActiveRepository, Name);
      // The same parsing as in the rename branch. A null Url makes the constructor throw.
      Remote.Url = new Uri(Url);

      _teamService.Remotes.AddOrUpdate(Remote);

      return Task.FromResult<bool?>(true);
    }

    /// <summary>
    /// Returns the collected failures instead of throwing.
    /// </summary>
    protected override async Task<ValidationResult> DoValidate() => await ValidatorInstance.ValidateAsync(this);

    #endregion

    #region Overrides

    /// <summary>
    /// Disposing _cleanUp stops updates to AllRemotes before the base class cleans up.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      _cleanUp.Dispose();
      base.Dispose(disposing);
    }

    #endregion

    #region Nested Types

    private class Validator : AbstractValidator<AddOrUpdateGitRemoteViewModel>
    {
      #region Constructors

      /// <summary>
      /// The Name rules are, in order: the name must be non-empty; an existing remote cannot be
      /// renamed to a case-only variant (e.g. "origin" to "Origin"); and no other remote may share
      /// the name ignoring case. The remote being edited is excluded from that last check.
      /// </summary>
      public Validator()
      {
        RuleFor(x => x.Name)
          .NotEmpty()
          .WithMessage("You must provide a name for the remote.");

        // Reject renames that only change the case of the name
        RuleFor(x => x)
          .Must(x => x.Remote.Name.NotEqualsIgnoreCase(x.Name))
          .When(x => !x.Remote.Name.Equals(x.Name, StringComparison.CurrentCulture), ApplyConditionTo.AllValidators)
          .OverridePropertyName("Name")
          .When(x => x.Remote != null, ApplyConditionTo.AllValidators)
          .WithMessage("You must provide a unique name for the remote.");

        // Ensure a unique name when adding
        RuleFor(x => x)
          .Must(vm => !vm.AllRemotes.Any(remote => remote != vm.Remote && remote.Name.EqualsIgnoreCase(vm.Name)))
          .OverridePropertyName("Name")
          .WithMessage("You must provide a unique name for the remote.");

        RuleFor(x => x.Url)
          .Must(x => Uri.TryCreate(x, UriKind.Absolute, out _))
          .WithMessage("You must provide a valid URL.");
      }

      #endregion
    }

    #endregion
  }
}
