/*
 * Wraps one stored GitRepository record for display, copying its name, last-opened time and path
 * once at construction. It exposes commands that pass the path or record to the file, team and
 * dialog services. Pin, Unpin and changes to IsPinned each set the model's IsPinned flag and store
 * the record with AddOrUpdate. Exceptions from Open, Remove and RemoveUnpinned are shown as error
 * messages.
 */
#region Imports

using System;
using System.Reactive;
using System.Reactive.Linq;
using JetBrains.Annotations;
using ReactiveUI;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

#endregion

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
  /// <summary>Represents a Git repository.</summary>
  public sealed class GitRepositoryViewModel : ReactiveObject, IGitRepositoryViewModel
  {
    #region Instance Fields

    /// <summary>
    /// Backing field for IsPinned. Assigning it through the property triggers the save subscription
    /// set up in the constructor.
    /// </summary>
    private bool _isPinned;

    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="GitRepositoryViewModel" /> class.</summary>
    public GitRepositoryViewModel([NotNull] GitRepository gitRepository,
                                   [NotNull] IDialogService dialogService,
                                   [NotNull] IFileService fileService,
                                   [NotNull] ITeamService teamService)
    {
      // The guarded locals are captured by the command lambdas below.
      var repository = gitRepository.GuardNotNull(nameof(gitRepository));
      var workingFileService = fileService.GuardNotNull(nameof(fileService));
      var workingDialogService = dialogService.GuardNotNull(nameof(dialogService));
      var workingTeamService = teamService.GuardNotNull(nameof(teamService));

      // These are read-only copies, so later changes to the model are not reflected here.
      Name = gitRepository.Name;
      LastOpened = gitRepository.LastOpened;
      Path = gitRepository.Path;

      CopyPathToClipboard = ReactiveCommand.Create(() => workingFileService.CopyTextToClipboard(Path));
      Open = ReactiveCommand.Create(() => workingTeamService.OpenRepository(Path));
      // Without this subscription, a failure in Open would reach ReactiveUI's default exception
      // handler instead of a dialog.
      Open.ThrownExceptions.Subscribe(e => workingDialogService.ShowError(e.Message));
      OpenFileLocation = ReactiveCommand.Create(() => workingFileService.OpenFolderLocation(Path));
      Remove = ReactiveCommand.Create(() => workingTeamService.Repository.Remove(repository));
      Remove.ThrownExceptions.Subscribe(e => workingDialogService.ShowError(e.Message));
      // Acts on the whole stored repository list, not just this entry.
      RemoveUnpinned = ReactiveCommand.Create(() => workingTeamService.Repository.RemoveUnpinnedRepositories());
      RemoveUnpinned.ThrownExceptions.Subscribe(e => workingDialogService.ShowError(e.Message));
      // Pin and Unpin change the model and store it, but do not assign this view model's IsPinned
      // property.
      Pin = ReactiveCommand.Create(() =>
      {
        repository.IsPinned = true;
        workingTeamService.Repository.AddOrUpdate(repository);
      });
      Unpin = ReactiveCommand.Create(() =>
      {
        repository.IsPinned = false;
        workingTeamService.Repository.AddOrUpdate(repository);
      });

      // Assigned before the subscription below exists, so this seeding does not write back to the
      // model.
      IsPinned = gitRepository.IsPinned;

      // Skip(1) drops the value loaded from the model, so only later toggles of the view model's
      // IsPinned are written to the model and stored.
      this.WhenAnyValue(x => x.IsPinned)
        .Skip(1)
        .Subscribe(x =>
        {
          // Example: toggling IsPinned from false to true sets the model flag and calls
          // AddOrUpdate once.
          repository.IsPinned = x;
          workingTeamService.Repository.AddOrUpdate(repository);
        });
    }

    #endregion

    #region Properties

    /// <summary>Whether the repository is pinned</summary>
    public bool IsPinned
    {
      get => _isPinned;
      // RaiseAndSetIfChanged only raises when the value differs, so assigning the same value does
      // not trigger a save.
      set => this.RaiseAndSetIfChanged(ref _isPinned, value);
    }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public DateTimeOffset? LastOpened { get; }

    /// <inheritdoc />
    public string Path { get; }

    #endregion

    #region Commands

    /// <inheritdoc />
    public ReactiveCommand<Unit, Unit> Open { get; }

    /// <inheritdoc />
    public ReactiveCommand<Unit, Unit> RemoveUnpinned { get; }

    /// <inheritdoc />
    public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

    /// <inheritdoc />
    public ReactiveCommand<Unit, Unit> OpenFileLocation { get; }

    /// <inheritdoc />
    public ReactiveCommand<Unit, Unit> Pin { get; }

    /// <inheritdoc />
    public ReactiveCommand<Unit, Unit> Remove { get; }

    /// <inheritdoc />
    public ReactiveCommand<Unit, Unit> Unpin { get; }

    #endregion
  }
}
