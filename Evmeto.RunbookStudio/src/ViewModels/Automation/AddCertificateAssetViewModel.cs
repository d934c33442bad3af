/*
 * Builds a certificate asset from a local file and uploads it to an automation account, as the
 * view model behind a save dialog. The constructor wires reactive pipelines: a non-empty name is
 * checked for uniqueness through the Azure service, the file path sets the detected content type,
 * and later path changes clear the password. The OpenFile command fills the path from a file
 * dialog. On save, the file is imported and exported as PFX. The result is base64-encoded into a
 * new CertificateAsset and sent to the service; a cloud failure clears the asset, shows an error
 * and makes the save report false.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AddCertificateAssetViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// One static validator instance is shared by every dialog; DoValidate runs it against the
        /// current instance.
        /// </summary>
        private static readonly IValidator<AddCertificateAssetViewModel> Validator = new AddOrUpdateCertificateAssetValidator();
        private readonly IDialogService _dialogService;
        private string _certificateName;
        private X509ContentType _certificateType;
        private string _description;
        private bool _isExportable;
        private bool _isNameUnique;
        private string _filePath = string.Empty;
        /// <summary>
        /// Starts empty, but may be null after the path changes, and ImportCertificate and
        /// SaveAsync read it as it stands then.
        /// </summary>
        private SecureString _password = new SecureString();

        /// <summary>
        /// Arguments are null-checked before any pipeline subscribes. WhenAnyValue emits the
        /// current value at once, so CertificateType starts as Unknown for the empty path. Skip(1)
        /// ignores that first emission, so only later path changes clear the password.
        /// StartWith(true) counts the name as unique until a non-empty name is checked, and empty
        /// names are filtered out, so clearing the name keeps the last result.
        /// </summary>
        public AddCertificateAssetViewModel(AutomationAccount automationAccount, IAzureService azureService, 
            IDialogService dialogService, IMessageService messageService)
            : base(messageService)
        {
            AutomationAccount = Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));
            AzureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            // name
            this.WhenAnyValue(x => x.CertificateName)
                .Where(x => x.IsNotNullOrEmpty())
                .Select(x => AzureService.IsResourceNameUnique<CertificateAsset>(automationAccount, x))
                .StartWith(true)
                .BindTo(this, x => x.IsNameUnique);

            // file path and certificate type
            this.WhenAnyValue(x => x.FilePath)
                .Select(x => x.IsNullOrEmpty()
                    ? X509ContentType.Unknown
                    : X509Certificate2.GetCertContentType(x))
                .BindTo(this, x => x.CertificateType);

            // Clear password after the path changes
            this.WhenAnyValue(x => x.FilePath).Skip(1).Subscribe(_ => Password = null);

            // commands
            OpenFile = ReactiveCommand.Create(OnOpenFile);
        }

        public AutomationAccount AutomationAccount { get; }

        public IAzureService AzureService { get; }

        public CertificateAsset CertificateAsset { get; private set; }

        /// <summary>
        /// Certificate name
        /// </summary>
        public string CertificateName
        {
            get { return _certificateName; }
            set { this.RaiseAndSetIfChanged(ref _certificateName, value); }
        }

        /// <summary>
        /// Certificate content type
        /// </summary>
        public X509ContentType CertificateType
        {
            get { return _certificateType; }
            set { this.RaiseAndSetIfChanged(ref _certificateType, value); }
        }

        public string Description
        {
            get { return _description; }
            set { this.RaiseAndSetIfChanged(ref _description, value); }
        }

        /// <summary>
        /// Certificate file path
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { this.RaiseAndSetIfChanged(ref _filePath, value); }
        }

        /// <summary>
        /// True if exportable
        /// </summary>
        public bool IsExportable
        {
            get { return _isExportable; }
            set { this.RaiseAndSetIfChanged(ref _isExportable, value); }
        }

        /// <summary>
        /// True if the name is unique
        /// </summary>
        public bool IsNameUnique
        {
            get { return _isNameUnique; }
            // Only the uniqueness pipeline in the constructor writes this value.
            private set { this.RaiseAndSetIfChanged(ref _isNameUnique, value); }
        }

        /// <summary>
        /// Command to open certificate file
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenFile { get; }

        /// <summary>
        /// Certificate password
        /// </summary>
        public SecureString Password
        {
            get { return _password; }
            // Set to null by the constructor's path pipeline, so a password entered for one file
            // is not carried over to another.
            set { this.RaiseAndSetIfChanged(ref _password, value); }
        }

        /// <summary>
        /// Reports success to the base class only when the asset was uploaded; an upload failure is
        /// shown to the user inside SaveAsync and reported as false.
        /// </summary>
        protected override async Task<bool?> DoSave()
        {
            await SaveAsync();
            // CertificateAsset is null when SaveAsync's catch ran, which turns an upload failure
            // into false.
            return CertificateAsset != null;
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        private X509Certificate2 ImportCertificate()
        {
            // GetExtension keeps the leading dot, so "C:\certs\app.pfx" gives ".pfx"; a path with
            // no extension throws before any import.
            var extension = System.IO.Path.GetExtension(FilePath);
            if (string.IsNullOrEmpty(extension))
            {
                throw new System.IO.FileFormatException("Unable to determine certificate file type.");
            }

            var certificate = new X509Certificate2();
            // Only .cer files are imported without a password; every other extension, such as
            // .pfx, is imported with the password.
            if (extension.Equals(".cer", StringComparison.OrdinalIgnoreCase))
            {
                certificate.Import(FilePath);
            }
            else
            {
                // Exportable lets SaveAsync export the private key again as PFX; MachineKeySet and
                // PersistKeySet keep the key in the machine store.
                const X509KeyStorageFlags keyStorageFlags = X509KeyStorageFlags.MachineKeySet
                                                            | X509KeyStorageFlags.Exportable
                                                            | X509KeyStorageFlags.PersistKeySet;
                certificate.Import(FilePath, Password.ConvertToUnsecureString(), keyStorageFlags);
            }

            return certificate;
        }

        private void OnOpenFile()
        {
            // Only the first selected file is used; if no file name comes back, FilePath and the
            // password stay unchanged.
            var file = _dialogService.ShowOpenFileDialog(null, false, CommonStrings.CertificateFilesFilter).FirstOrDefault();
            if (file.IsNotNullOrEmpty())
            {
                FilePath = file;
            }
        }

        private async Task SaveAsync()
        {
            try
            {
                // Only CloudOperationException is caught below, so a failed import propagates out
                // of SaveAsync and DoSave.
                var certificate = ImportCertificate();

                // The asset is assigned before the upload. Data holds the certificate exported as
                // PFX and base64-encoded, and Password holds the plain-text password.
                CertificateAsset = new CertificateAsset(CertificateName, AutomationAccount.Id)
                {
                    Description = Description,
                    IsExportable = IsExportable,
                    Thumbprint = certificate.Thumbprint,
                    Password = Password.ConvertToUnsecureString(),
                    Path = FilePath,
                    Data = Convert.ToBase64String(certificate.Export(X509ContentType.Pfx))
                };

                await AzureService.CreateOrUpdateAutomationResource(CertificateAsset);
            }
            catch (CloudOperationException exception)
            {
                // Resetting to null is what makes DoSave return false after a failed upload.
                CertificateAsset = null;
                var message = $"Failed to upload certificate to {AutomationAccount}. Details: {exception.Message}";
                _dialogService.ShowError(message);
            }
        }
    }
}
