/*
 * A dialog view model that either creates a Git profile or edits one that is passed in. The
 * constructor copies the profile's fields into editable properties, with change notifications
 * switched off. If no profile is given, it suggests the name "Default" when the service holds no
 * profiles yet. DoSave writes the edited values back into the same profile object, or into a new
 * one, and hands it to the service's AddOrUpdate. Lookup passes a name-based search straight
 * through to the service.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System.Threading.Tasks;
    using DynamicData.Kernel;
    using EnsureThat;
    using FluentValidation;
    using FluentValidation.Results;
    using Evmeto.RunbookStudio.Models.Team;
    using Evmeto.RunbookStudio.Validators;
    using Evmeto.RunbookStudio.VersionControl;
    using ReactiveUI;
    using ReactiveUI.Wpf;

    public sealed class AddOrUpdateGitProfileViewModel : SaveDialogWindowBase, IAddOrUpdateGitProfileViewModel
    {
        private static readonly IValidator<AddOrUpdateGitProfileViewModel> Validator = new AddOrUpdateGitProfileValidator();

        #region Fields

        private readonly IGitProfileService _profilesService;
        private string _profileName;
        private string _name;
        private string _email;

        #endregion Fields

        #region Constructors

        public AddOrUpdateGitProfileViewModel(
            Interfaces.IMessageService messagService,
            IGitProfileService profilesService,
            GitProfile profile = null)
            : base(messagService)
        {
            _profilesService = EnsureArg.IsNotNull(profilesService, nameof(profilesService));

            // ReactiveUI raises no property-changed notifications inside this block, so loading
            // the initial values does not look like a user edit.
            using (SuppressChangeNotifications())
            {
                Profile = profile;
                // With no profile and an empty service, the name becomes "Default". With no
                // profile and one existing profile, it becomes an empty string. With a profile,
                // its own ProfileName is used whatever the count.
                ProfileName = profile?.ProfileName ?? (_profilesService.Count == 0 ? "Default" : string.Empty);
                Name = profile?.Name;
                Email = profile?.Email;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Profile is null for a new profile until DoSave creates one. For an edit, it is the
        /// caller's own instance.
        /// </summary>
        public GitProfile Profile { get; private set; }

        public string ProfileName
        {
            get => _profileName;
            set => this.RaiseAndSetIfChanged(ref _profileName, value);
        }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string Email
        {
            get => _email;
            set => this.RaiseAndSetIfChanged(ref _email, value);
        }

        #endregion Properties

        #region Public members

        /// <summary>
        /// The result is a DynamicData Optional, so a missing name comes back as an empty Optional
        /// and not as null.
        /// </summary>
        public Optional<GitProfile> Lookup(string profileName)
        {
            return _profilesService.Lookup(profileName);
        }

        #endregion Public members

        #region Protected members

        protected override Task<bool?> DoSave()
        {
            // When editing, the caller's object is changed in place before AddOrUpdate. Anyone
            // holding that reference sees the new values even before the service call.
            Profile = Profile ?? new GitProfile();
            Profile.ProfileName = ProfileName;
            Profile.Name = Name;
            Profile.Email = Email;

            _profilesService.AddOrUpdate(Profile);

            return System.Threading.Tasks.Task.FromResult<bool?>(true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            // The static Validator instance is shared by all dialogs of this type.
            return await Validator.ValidateAsync(this);
        }

        #endregion Protected members
    }
}
