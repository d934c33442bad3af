/*
 * Holds the Bitbucket sign-in state shown in the UI: user name, password, avatar, and a connected
 * flag and an editing flag that move together. The constructor fills these from the team service's
 * stored Bitbucket profile, or from a default profile when none is stored. Connect sends the
 * entered credentials to the team service and takes its fields from the profile that comes back.
 * Disconnect removes the stored authentication and clears the fields, Cancel reloads the stored
 * profile, and Edit only turns editing on. Connect is gated by the validation result, and the
 * other three commands are enabled only while connected.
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
    public sealed class BitbucketAuthenticationViewModel : RunbookStudioView, IGitAuthenticationViewModel
    {
        /// <summary>
        /// One validator instance serves every view model of this type; it holds only rules and no
        /// per-instance state.
        /// </summary>
        private static readonly Validator TheValidator = new Validator();
        private readonly IMessageService _messageService;
        private readonly ITeamService _teamService;
        private string _avatar;
        private bool _isConnected;
        private bool _isEditing;
        private bool _isSelected;
        private SecureString _password;
        private string _userName;

        public BitbucketAuthenticationViewModel(IDialogService dialogService, IMessageService messageService, ITeamService teamService)
            : base(messageService)
        {
            // dialogService is checked but not kept; it is only used below to receive errors from
            // the commands.
            Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            Provider = GitProvider.Bitbucket;

            // Comes from the stored credentials for Bitbucket, or from a fresh default profile
            // when none is stored, so the assignments below always have a profile to read.
            var profile = GetAuthenticationProfileOrDefault();

            //Set base properties from git profile
            Avatar = profile.Avatar;
            UserName = profile.UserName;
            Password = profile.Password.ConvertToSecureString();
            // The connected state is inferred from the avatar alone: a stored profile with an
            // empty avatar opens disconnected and in editing mode.
            IsConnected = profile.Avatar.IsNotNullOrEmpty();
            IsEditing = !IsConnected;

            // Edit, Cancel and Disconnect are enabled only in the connected state.
            var isConnected = this.WhenAnyValue(x => x.IsConnected);
            Edit = ReactiveCommand.Create(OnEdit, isConnected);
            Cancel = ReactiveCommand.Create(OnCancel, isConnected);
            // Connect is enabled only while the current ValidationResult is valid, which needs a
            // user name and a password that meet the Validator rules below.
            var canAuthenticate = this.WhenAnyValue(x => x.ValidationResult).Select(x => x.IsValid);
            Connect = ReactiveCommand.CreateFromTask(OnConnect, canAuthenticate);
            // Failures from the authentication call appear as an error dialog instead of reaching
            // ReactiveUI's default exception handler.
            Connect.ThrownExceptions.Subscribe(dialogService.ShowError);
            Disconnect = ReactiveCommand.Create(OnDisconnect, isConnected);
            Disconnect.ThrownExceptions.Subscribe(dialogService.ShowError);
            EnableAllProperties();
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

        public SecureString Password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }

        public GitProvider Provider { get; }

        public string Avatar
        {
            get => _avatar;
            private set => this.RaiseAndSetIfChanged(ref _avatar, value);
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ReactiveCommand<Unit, Unit> Cancel { get; }

        /// <summary>
        /// Gets the connect command.
        /// </summary>
        /// <value>The connect command.</value>
        public ReactiveCommand<Unit, Unit> Connect { get; }

        /// <summary>
        /// Gets the disconnect command.
        /// </summary>
        /// <value>The disconnect command.</value>
        public ReactiveCommand<Unit, Unit> Disconnect { get; }

        /// <summary>
        /// Gets the edit command.
        /// </summary>
        /// <value>The edit command.</value>
        public ReactiveCommand<Unit, Unit> Edit { get; }

        public bool IsConnected
        {
            get => _isConnected;
            private set => this.RaiseAndSetIfChanged(ref _isConnected, value);
        }

        public string ProviderName => Provider.GetDescription();

        public string UserName
        {
            get => _userName;
            set => this.RaiseAndSetIfChanged(ref _userName, value);
        }

        /// <summary>
        /// Releases the SecureString that holds the current password before the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool isDiposing)
        {
            _password?.Dispose();
            base.Dispose(isDiposing);
        }

        protected override async Task<ValidationResult> ValidateAsync()
            => await TheValidator.ValidateAsync(this);

        /// <summary>
        /// The team service returns an optional profile; ValueOr builds the provider's default
        /// profile only when no profile is stored.
        /// </summary>
        private GitHostProfile GetAuthenticationProfileOrDefault()
            => _teamService.GetCredentials(Provider)
                .ValueOr(() => Provider.CreateDefaultProfile());

        /// <summary>
        /// Discards unsaved edits by reloading the stored profile; unlike the constructor, it turns
        /// editing off even when the reloaded profile has no avatar.
        /// </summary>
        private void OnCancel()
        {
            var existingProfile = GetAuthenticationProfileOrDefault();

            //Set base properties from git profile
            Avatar = existingProfile.Avatar;
            UserName = existingProfile.UserName;
            Password = existingProfile.Password.ConvertToSecureString();
            IsConnected = existingProfile.Avatar.IsNotNullOrEmpty();
            IsEditing = false;
        }

        private async Task OnConnect()
        {
            // The busy cursor is released when the block ends, including when authentication
            // throws.
            using (_messageService.ShowBusyCursor())
            {
                // Starting from the stored profile keeps its other fields; only the user name,
                // host domain and password are overwritten.
                var newProfile = GetAuthenticationProfileOrDefault();
                newProfile.UserName = UserName;
                newProfile.HostDomain = $"{UserName}@bitbucket.org/{UserName}";
                newProfile.Password = Password.ConvertToUnsecureString();

                // The fields below are then set from the returned profile, not from what was
                // typed. If this call throws, those lines are skipped, so both flags keep their
                // old values and the error goes to the dialog.
                var gitHostProfile = await _teamService.AuthenticateProvider(Provider, newProfile);
                Password = gitHostProfile.Password.ConvertToSecureString();
                Avatar = gitHostProfile.Avatar;
                UserName = gitHostProfile.UserName;

                IsConnected = true;
                IsEditing = false;
            }
        }

        /// <summary>
        /// Clears the stored authentication first and then empties the fields; the empty
        /// SecureString fails the password rule, so a new password is needed before connecting
        /// again.
        /// </summary>
        private void OnDisconnect()
        {
            _teamService.RemoveGitAuthentication(Provider);
            Avatar = string.Empty;
            UserName = string.Empty;
            Password = new SecureString();
            IsConnected = false;
            IsEditing = true;
        }

        private void OnEdit()
            => IsEditing = true;

        private class Validator : AbstractValidator<BitbucketAuthenticationViewModel>
        {
            public Validator()
            {
                // NotEmpty rejects user names that are null, empty or only whitespace.
                RuleFor(x => x.UserName).NotEmpty().WithMessage("You must specify a user name.");
                // Only an empty SecureString fails this rule: for null, x?.Length is null, which
                // is not equal to 0, so the rule passes.
                RuleFor(x => x.Password).Must(x => x?.Length != 0).WithMessage("You must specify a password.");
            }
        }
    }
}
