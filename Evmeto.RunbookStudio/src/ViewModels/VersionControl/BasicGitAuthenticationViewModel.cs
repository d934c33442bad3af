/*
 * Handles personal-access-token sign-in for one Git provider. The constructor loads the stored
 * profile from the team service, or the provider's default when none is stored, into the bindable
 * properties. The Connect, Cancel, Disconnect and Edit commands then move the view between an
 * editing state and a connected state. IsConnected enables Edit, Cancel and Disconnect, and the
 * validation result enables Connect. The token is held in a SecureString that is disposed whenever
 * it is replaced and when the view model is disposed.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Security;
    using System.Threading.Tasks;
    using Common.Extensions;
    using DynamicData.Kernel;
    using EnsureThat;
    using FluentValidation;
    using Helpers;
    using Interfaces;
    using Models.Team;
    using ReactiveUI;
    using RunbookStudio.VersionControl;
    using Services;

    /// <summary>
    ///     Provides the authentication user interface and logic for Git-based services that use a personal
    ///     access token for authentication.
    /// </summary>
    public sealed class BasicGitAuthenticationViewModel : RunbookStudioView, IGitAuthenticationViewModel
    {
        /// <summary>
        /// Static, so every instance shares it; it holds only the token rule defined at the bottom
        /// of the class.
        /// </summary>
        private static readonly Validator TheValidator = new Validator();
        private readonly IMessageService _messageService;
        private readonly ITeamService _teamService;

        private string _avatar;
        private bool _isConnected;
        private bool _isEditing;
        private bool _isSelected;

        /// <summary>
        /// Owned by this instance: the property setter and Dispose release it, so a SecureString
        /// handed in through the setter must not be reused by the caller afterwards.
        /// </summary>
        private SecureString _personalAccessToken;
        private string       _userName;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BasicGitAuthenticationViewModel" /> class.
        /// </summary>
        /// <param name="provider">The Git provider.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="messageService">The message service.</param>
        /// <param name="teamService">The team service.</param>
        public BasicGitAuthenticationViewModel(GitProvider   provider,
                                               IDialogService dialogService,
                                               IMessageService messageService,
                                               ITeamService    teamService)
            : base(messageService)
        {
            Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            _teamService    = Ensure.Any.IsNotNull(teamService, nameof(teamService));

            Provider = provider;

            // Uses the stored credentials when the team service has them; otherwise it uses a
            // fresh default profile for the provider.
            GitHostProfile profile = GetAuthenticationProfileOrDefault();

            Avatar              = profile.Avatar;
            UserName            = profile.UserName;
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            // A profile counts as connected only when it has an avatar. A stored profile with a
            // token but no avatar therefore opens in editing mode.
            IsConnected         = profile.Avatar.IsNotNullOrEmpty();
            IsEditing           = !IsConnected;

            IObservable<bool> isConnected = this.WhenAnyValue(x => x.IsConnected);

            // Edit and Cancel are enabled only while connected, so Cancel backs out of editing an
            // existing connection and is never available before the first successful Connect.
            Edit = ReactiveCommand.Create(OnEdit, isConnected);

            Cancel = ReactiveCommand.Create(OnCancel, isConnected);

            // ValidationResult is produced by the base class through ValidateAsync. An empty token
            // makes it invalid, which keeps Connect disabled.
            var isValidationValid = this.WhenAnyValue(x => x.ValidationResult)
                                        .Select(x => x.IsValid);

            Connect = ReactiveCommand.CreateFromTask(OnConnect, isValidationValid);
            // Subscribing to ThrownExceptions makes ReactiveUI report Connect and Disconnect
            // failures through the error dialog. Without the subscription, ReactiveUI would route
            // them to its default exception handler.
            Connect.ThrownExceptions.Subscribe(dialogService.ShowError);

            Disconnect = ReactiveCommand.Create(OnDisconnect, isConnected);
            Disconnect.ThrownExceptions.Subscribe(dialogService.ShowError);

            EnableAllProperties();
        }

        /// <summary>
        ///     Gets a value indicating whether the credentials are being edited.
        /// </summary>
        [NotValidated]
        public bool IsEditing
        {
            get => _isEditing;
            private set => this.RaiseAndSetIfChanged(ref _isEditing, value);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        [NotValidated]
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        /// <summary>
        ///     Gets or sets the user's personal access token.
        /// </summary>
        /// <value>The personal access token.</value>
        public SecureString PersonalAccessToken
        {
            get => _personalAccessToken;

            set
            {
                // Disposes the current token before the new value is stored, so replacing the
                // property frees the old secure buffer.
                _personalAccessToken?.Dispose();
                this.RaiseAndSetIfChanged(ref _personalAccessToken, value);
            }
        }

        /// <summary>Gets the authentication provider.</summary>
        /// <value>The authentication provider.</value>
        public GitProvider Provider { get; }

        public string Avatar
        {
            get => _avatar;
            private set => this.RaiseAndSetIfChanged(ref _avatar, value);
        }

        public ReactiveCommand<Unit, Unit> Cancel { get; }

        public ReactiveCommand<Unit, Unit> Connect { get; }

        public ReactiveCommand<Unit, Unit> Disconnect { get; }

        public ReactiveCommand<Unit, Unit> Edit { get; }

        /// <summary>Gets or sets a value indicating whether this instance is connected.</summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        [NotValidated]
        public bool IsConnected
        {
            get => _isConnected;
            private set => this.RaiseAndSetIfChanged(ref _isConnected, value);
        }

        /// <summary>Gets the name of the provider.</summary>
        /// <value>The name of the provider.</value>
        public string ProviderName => Provider.GetDescription();

        public string UserName
        {
            get => _userName;
            private set => this.RaiseAndSetIfChanged(ref _userName, value);
        }

        protected override void Dispose(bool isDiposing)
        {
            // Releases the token before the base class runs its own disposal.
            _personalAccessToken?.Dispose();

            base.Dispose(isDiposing);
        }

        protected override async Task<FluentValidation.Results.ValidationResult> ValidateAsync() => await TheValidator.ValidateAsync(this);

        /// <summary>
        /// Shared by the constructor, Cancel and Connect, so all three start from the same
        /// stored-or-default profile.
        /// </summary>
        private GitHostProfile GetAuthenticationProfileOrDefault()
        {
            return _teamService.GetCredentials(Provider)
                               .ValueOr(() => Provider.CreateDefaultProfile());
        }

        private void OnCancel()
        {
            // Discards unsaved edits by re-reading the stored profile, the same way the
            // constructor does. Unlike the constructor, it always turns editing off.
            GitHostProfile profile = GetAuthenticationProfileOrDefault();

            Avatar              = profile.Avatar;
            UserName            = profile.UserName;
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            IsConnected         = profile.Avatar.IsNotNullOrEmpty();
            IsEditing           = false;
        }

        private async Task OnConnect()
        {
            using (_messageService.ShowBusyCursor())
            {
                GitHostProfile profile = GetAuthenticationProfileOrDefault();
                // Only the token comes from the form; the other profile fields keep their stored
                // or default values before authentication.
                profile.PersonalAccessToken = PersonalAccessToken.ConvertToUnsecureString();

                // If authentication throws, the properties below are left unchanged, the using
                // block still restores the cursor, and the error reaches the dialog through
                // ThrownExceptions.
                GitHostProfile auth = await _teamService.AuthenticateProvider(Provider,
                                                                              profile);

                // Replaces the entered token with the one returned by the service and marks the
                // view connected.
                PersonalAccessToken = auth.PersonalAccessToken.ConvertToSecureString();
                Avatar              = auth.Avatar;
                UserName            = auth.UserName;
                IsConnected         = true;
                IsEditing           = false;
            }
        }

        private void OnDisconnect()
        {
            // Removes the stored credentials first and then clears the fields. The new empty
            // SecureString fails validation, so Connect stays disabled until a token is typed.
            _teamService.RemoveGitAuthentication(Provider);

            Avatar              = string.Empty;
            UserName            = string.Empty;
            PersonalAccessToken = new SecureString();
            IsConnected         = false;
            IsEditing           = true;
        }

        private void OnEdit() => IsEditing = true;

        private class Validator : AbstractValidator<BasicGitAuthenticationViewModel>
        {
            public Validator()
            {
                // A token of length zero fails this rule.
                RuleFor(x => x.PersonalAccessToken)
                    .Must(x => x?.Length != 0)
                    .WithMessage("You must specify a valid Personal Access Token.");
            }
        }
    }
}
