/*
 * Backs a dialog that creates a credential asset in an automation account or edits an existing one
 * passed to the constructor. The constructor copies the existing credential's fields into bindable
 * properties. For new credentials only, it rechecks name uniqueness through the Azure service on
 * each name change. Saving writes the properties onto the credential object and uploads it, and a
 * cloud failure is shown in an error dialog and reported as an unsuccessful save.
 */
using System;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;

using EnsureThat;

using FluentValidation;
using FluentValidation.Results;

using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AddOrUpdateCredentialAssetViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// Shared by all instances; it validates the view model as a whole, so its rules read these
        /// properties directly.
        /// </summary>
        private static readonly AddOrUpdateCredentialAssetValidator Validator = new AddOrUpdateCredentialAssetValidator();
        private readonly AutomationAccount _automationAccount;
        private readonly IDialogService _dialogService;

        private SecureString _confirmPassword;
        private bool _isCredentialNameUnique;
        private string _credentialName;
        private string _description;
        private SecureString _password;
        private string _userName;

        public AddOrUpdateCredentialAssetViewModel(
            AutomationAccount automationAccount,
            IAzureService azureService,
            IDialogService dialogService,
            IMessageService messageService,
            CredentialAsset credential = null)
            : base(messageService)
        {
            _automationAccount = EnsureArg.IsNotNull(automationAccount, nameof(automationAccount));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            EnsureArg.IsNotNull(azureService, nameof(azureService));

            AzureService = azureService;
            Credential = credential;

            // Change notifications raised while the properties are seeded from the existing
            // credential are suppressed.
            using (SuppressChangeNotifications())
            {
                IsNewCredential = credential == null;

                // With no credential, every ?. chain yields null, so a new credential starts with
                // empty fields.
                CreationTime = credential?.CloudCreationTime;
                CredentialName = credential?.Name;
                Description = credential?.Description;

                UserName = credential?.UserName;
                Password = credential?.Password.ConvertToSecureString();
                // Both properties refer to the same SecureString instance, so an unedited password
                // already matches its confirmation.
                ConfirmPassword = Password;
            }

            // StartWith(true) sets the flag to true at once, and after that one result is bound
            // per non-empty name typed while creating. When editing an existing credential, or
            // when the name is cleared, the filter passes nothing and the flag keeps its last
            // value.
            this.WhenAnyValue(x => x.CredentialName)
                .Where(x => credential == null && !string.IsNullOrEmpty(x))
                .Select(x => AzureService.IsResourceNameUnique<CredentialAsset>(automationAccount, x))
                .StartWith(true)
                .BindTo(this, x => x.IsCredentialNameUnique);
        }

        public IAzureService AzureService { get; }

        public SecureString ConfirmPassword
        {
            get => _confirmPassword;
            set => this.RaiseAndSetIfChanged(ref _confirmPassword, value);
        }

        public DateTimeOffset? CreationTime { get; }

        public CredentialAsset Credential { get; private set; }

        public string CredentialName
        {
            get => _credentialName;
            set => this.RaiseAndSetIfChanged(ref _credentialName, value);
        }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool IsCredentialNameUnique
        {
            get => _isCredentialNameUnique;
            set => this.RaiseAndSetIfChanged(ref _isCredentialNameUnique, value);
        }

        public bool IsNewCredential { get; }

        public SecureString Password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }

        public string UserName
        {
            get => _userName;
            set => this.RaiseAndSetIfChanged(ref _userName, value);
        }

        protected override async Task<bool?> DoSave()
        {
            try
            {
                // On the first save of a new credential the object is created and kept, so a retry
                // after a failed upload reuses it. For an existing credential, CredentialName is
                // never written back.
                Credential = Credential ?? new CredentialAsset(CredentialName, _automationAccount.Id);
                Credential.Description = Description;
                Credential.UserName = UserName;
                // The upload carries the password as a plain string.
                Credential.Password = Password.ConvertToUnsecureString();

                // Only CloudOperationException is turned into an error dialog and a false result;
                // any other exception propagates to the caller.
                await AzureService.CreateOrUpdateAutomationResource(Credential);

                return true;
            }
            catch (CloudOperationException ex)
            {
                string message = $"Failed to upload credential to {_automationAccount}. Details: {ex.Message}";
                _dialogService.ShowError(message);

                return false;
            }
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }
    }
}
