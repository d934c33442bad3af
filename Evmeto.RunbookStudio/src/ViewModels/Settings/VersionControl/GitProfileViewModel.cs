/*
 * Presents one Git profile for display. Name fields are copied from the profile at construction,
 * and IsCurrent tracks whether the team service's active profile is this very instance. That flag
 * decides whether the Delete command can execute, together with the rule that a profile named
 * Default keeps it disabled. Dispose releases the subscription behind IsCurrent.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class GitProfileViewModel
        : ReactiveObject,
            IGitProfileViewModel,
            IDisposable
    {
        private readonly ObservableAsPropertyHelper<bool> _isActive;
        private readonly IDialogService _dialogService;
        private readonly ITeamService _teamService;
        private readonly IDisposable _cleanUp;

        private string _profileName;

        public GitProfileViewModel(GitProfile profile,
            IDialogService dialogService,
            ITeamService teamService)
        {
            _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _teamService = EnsureThat.Ensure.Any.IsNotNull(teamService, nameof(teamService));

            Profile = EnsureThat.Ensure.Any.IsNotNull(profile, nameof(profile));

            // A one-time snapshot compared by reference; unlike IsCurrent, it does not follow
            // later changes of the active profile.
            IsCurrentProfile = ReferenceEquals(teamService.ActiveProfile, profile);

            ProfileName = profile.ProfileName;
            Name = profile.Name;
            Email = profile.Email;

            // Observes ActiveProfile through the team service field and compares by reference, so
            // a different GitProfile object with the same values counts as not active.
            _isActive = this.WhenAnyValue(x => x._teamService.ActiveProfile)
                .Select(x => ReferenceEquals(x, profile))
                .ToProperty(this, x => x.IsCurrent);


            // Return emits once, and CombineLatest re-evaluates on each IsCurrent change. The name
            // match is ordinal, so "Default" is never deletable, while "default" becomes deletable
            // once it is not current.
            var canDelete = Observable.Return(profile.ProfileName.Equals("Default", StringComparison.Ordinal))
                .CombineLatest(this.WhenAnyValue(x => x.IsCurrent), (isDefault, isCurrent) => (!isDefault && !isCurrent));

            Delete = ReactiveCommand.Create(() => { }, canDelete);

            Update = ReactiveCommand.Create(() => { });

            _cleanUp = new CompositeDisposable(_isActive);
        }

        public GitProfile Profile { get; }

        public string ProfileName
        {
            get => _profileName;
            private set => this.RaiseAndSetIfChanged(ref _profileName, value);
        }

        public string Name { get; }

        public string Email { get; }


        public bool IsCurrentProfile { get; }

        public ReactiveCommand<Unit, Unit> Update { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public bool IsCurrent => _isActive.Value;

        private void ShowUpdateGitProfileDialog()
        {
            _dialogService.Team.ShowAddOrUpdateProfileDialog(Profile);
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        /// <summary>
        /// Returns the profile name so the object shows by that name wherever it is rendered as
        /// text.
        /// </summary>
        public override string ToString()
        {
            return ProfileName;
        }
    }
}
