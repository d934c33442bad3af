/*
 * Edits and stores the credentials for one Git hosting provider: a host domain and a personal
 * access token, plus the avatar and user name the team service returns once authentication
 * succeeds. The constructor loads the saved profile from the team service, or a default profile
 * for the provider if none is saved. Edit, Cancel and Disconnect are enabled only while
 * IsConnected is true. Connect is enabled only while the current ValidationResult is valid.
 * Connect sends the profile to the team service and takes its reply, Cancel reloads the stored
 * profile, and Disconnect removes it.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class AdvancedGitAuthenticationViewModel : RunbookStudioView, IGitAuthenticationViewModel
    {
        /// <summary>
        /// One static validator is shared by every instance; its rules read only the instance
        /// passed to ValidateAsync.
        /// </summary>
        private static readonly Validator TheValidator = new Validator();
        private readonly ITeamService _teamService;
        private string _avatar;
        private string _hostDomain;
        private bool _isConnected;
        private bool _isEditing;
        private bool _isSelected;
        private SecureString _personalAccessToken;
        private string _userName;

        public AdvancedGitAuthenticationViewModel(GitProvider provider, IDialogService dialogService,
            IMessageService messageService, ITeamService teamService) : base(messageService)
        {
            Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            Provider = provider;
            GitHostProfile profile = GetAuthenticationProfileOrDefault();
            Avatar = profile.Avatar;
            UserName = profile.UserName;
            HostDomain = profile.HostDomain;
            // The plain-text token from the profile is kept only as a SecureString from here on.
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            // Connection state comes only from whether the profile has an avatar, and an
            // unconnected view opens in editing mode so the fields can be filled in.
            IsConnected = profile.Avatar.IsNotNullOrEmpty();
            IsEditing = !IsConnected;

            IObservable<bool> canExecute = this.WhenAnyValue(x => x.IsConnected);

            Edit = ReactiveCommand.Create(OnEdit, canExecute);
            Cancel = ReactiveCommand.Create(OnCancel, canExecute);
            
            IObservable<bool> canConnect = this.WhenAnyValue(x => x.ValidationResult).Select(x => x.IsValid);            
            Connect = ReactiveCommand.CreateFromTask(OnConnect, canConnect);
            // Exceptions from the authentication task are shown as an error dialog; without a
            // subscriber, ReactiveUI would pass them to its default exception handler.
            Connect.ThrownExceptions.Subscribe(dialogService.ShowError);
            
            Disconnect = ReactiveCommand.Create(OnDisconnect, canExecute);
            Disconnect.ThrownExceptions.Subscribe(dialogService.ShowError);

            EnableAllProperties();
        }

        public string HostDomain
        {
            get => _hostDomain;
            set => this.RaiseAndSetIfChanged(ref _hostDomain, value);
        }

        [NotValidated]
        public bool IsEditing
        {
            get => _isEditing;
            private set => this.RaiseAndSetIfChanged(ref _isEditing, value);
        }

        [NotValidated]
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public SecureString PersonalAccessToken
        {
            get => _personalAccessToken;
            set
            {
                // The previous token is disposed before the new one is stored, so a SecureString
                // must not be used after another one has been assigned in its place.
                _personalAccessToken?.Dispose();
                this.RaiseAndSetIfChanged(ref _personalAccessToken, value);
            }
        }

        [NotValidated]
        public GitProvider Provider { get; }

        public string Avatar
        {
            get => _avatar;
            private set => this.RaiseAndSetIfChanged(ref _avatar, value);
        }

        public ReactiveCommand<Unit, Unit> Cancel { get; }
        public ReactiveCommand<Unit, Unit> Connect { get; }

        [NotValidated]
        public bool IsConnected
        {
            get => _isConnected;
            private set => this.RaiseAndSetIfChanged(ref _isConnected, value);
        }

        public string ProviderName => Provider.GetDescription();

        public string UserName
        {
            get => _userName;
            private set => this.RaiseAndSetIfChanged(ref _userName, value);
        }

        public ReactiveCommand<Unit, Unit> Disconnect { get; }
        public ReactiveCommand<Unit, Unit> Edit { get; }

        protected override void Dispose(bool isDiposing)
        {
            // Releases the token still held when the view model is disposed.
            _personalAccessToken?.Dispose();
            base.Dispose(isDiposing);
        }

        protected override async Task<ValidationResult> ValidateAsync() =>
            await TheValidator.ValidateAsync(this);

        /// <summary>
        /// GetCredentials yields an optional value, and the default profile is built only when no
        /// credentials are stored for this provider.
        /// </summary>
        private GitHostProfile GetAuthenticationProfileOrDefault() =>
            _teamService.GetCredentials(Provider).ValueOr(() => GitHostingProviderEx.CreateDefaultProfile(Provider));

        private void OnCancel()
        {
            // Discards unsaved edits by restoring every field from the stored profile and leaving
            // editing mode.
            GitHostProfile profile = GetAuthenticationProfileOrDefault();
            Avatar = profile.Avatar;
            HostDomain = profile.HostDomain;
            UserName = profile.UserName;
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            IsConnected = profile.Avatar.IsNotNullOrEmpty();
            IsEditing = false;
        }

        private async Task OnConnect()
        {
            using (ShowBusyCursor())
            {
                // Starting from the stored profile keeps its other fields, so only the host domain
                // and the token are taken from the form before the call.
                GitHostProfile profile = GetAuthenticationProfileOrDefault();
                profile.HostDomain = HostDomain;
                profile.PersonalAccessToken = PersonalAccessToken.ConvertToUnsecureString();
                GitHostProfile gitProfile = await _teamService.AuthenticateProvider(Provider, profile);
                // The token, avatar and user name all come from the service's reply, and assigning
                // the token disposes the SecureString held until now.
                PersonalAccessToken = gitProfile.PersonalAccessToken.ConvertToSecureString();
                Avatar = gitProfile.Avatar;
                UserName = gitProfile.UserName;
                // If AuthenticateProvider throws, none of these assignments run, so the previous
                // state stays in place, while the using block still restores the cursor.
                IsConnected = true;
                IsEditing = false;
            }
        }

        private void OnDisconnect()
        {
            // Removes the stored credentials and then resets the form, and the new empty
            // SecureString has Length 0, so it fails the token rule until a token is entered.
            _teamService.RemoveGitAuthentication(Provider);
            Avatar = string.Empty;
            HostDomain = string.Empty;
            UserName = string.Empty;
            PersonalAccessToken = new SecureString();
            IsConnected = false;
            IsEditing = true;
        }

        private void OnEdit() => IsEditing = true;

        private class Validator : AbstractValidator<AdvancedGitAuthenticationViewModel>
        {
            public Validator()
            {
                // NotEmpty rejects null, empty and whitespace-only host domains.
                RuleFor(x => x.HostDomain).NotEmpty()
                    .WithMessage("You must specify a valid host domain.");
                // A null token passes this rule, because null?.Length gives null, which is not
                // equal to 0; only a token with Length 0 fails.
                RuleFor(x => x.PersonalAccessToken).Must(x => x?.Length != 0)
                    .WithMessage("You must specify a valid Personal Access Token.");
            }
        }
    }
}
