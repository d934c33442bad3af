/*
 * Shows a certificate asset's details in a save dialog and lets the user edit only its
 * description. Name, expiry, thumbprint and exportability are copied once in the constructor and
 * are read-only. A command copies the thumbprint to the clipboard through the file service. Saving
 * writes the description onto the asset and uploads it through the Azure service, and reports
 * cloud failures as an error message.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class UpdateCertificateAssetViewModel : SaveDialogWindowBase
    {
        private readonly IAzureService _azureService;
        private string _description;


        public UpdateCertificateAssetViewModel(
            CertificateAsset certificateAsset,
            IAzureService azureService,
            IFileService fileService,
            IMessageService messageService)
            : base(messageService)
        {
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            // The file service is not stored in a field and is used only inside the copy command's
            // lambda.
            Ensure.Any.IsNotNull(fileService, nameof(fileService));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            CertificateAsset = Ensure.Any.IsNotNull(certificateAsset, nameof(certificateAsset));

            // These values are snapshots; later changes to the asset object do not show here.
            Description = certificateAsset.Description;
            Expiration = certificateAsset.ExpiryTime;
            Thumbprint = certificateAsset.Thumbprint;
            IsExportable = certificateAsset.IsExportable;

            // The command is enabled only while the thumbprint is non-null and non-empty. Since
            // Thumbprint has no setter, this is fixed once construction is done.
            var copyIsEnabled = this.WhenAnyValue(x => x.Thumbprint).SelectNotNullOrEmpty();
            CopyThumprint = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(Thumbprint), copyIsEnabled);
        }

        public CertificateAsset CertificateAsset { get; }

        public string CertificateName => CertificateAsset.Name;

        public ReactiveCommand<Unit, Unit> CopyThumprint { get; }

        public string Description
        {
            get { return _description; }
            set { this.RaiseAndSetIfChanged(ref _description, value); }
        }

        public DateTimeOffset? Expiration { get; }

        public bool IsExportable { get; }

        public string Thumbprint { get; }


        /// <summary>
        /// The description is written onto the asset before the upload, so it stays changed on the
        /// asset even if the upload fails.
        /// </summary>
        protected override async Task<bool?> DoSave()
        {
            try
            {
                CertificateAsset.Description = Description;

                await _azureService.CreateOrUpdateAutomationResource(CertificateAsset);

                return true;
            }
            catch (CloudOperationException ex)
            {
                // The asset is inserted through its string conversion.
                string message = $"Failed to upload certificate {CertificateAsset}. {ex.Message}";
                ShowError(message);
                return false;
            }
        }
    }
}
