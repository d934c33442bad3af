/*
 * Builds the license dialog from two child view models, one for application license details and
 * one for module licenses, both created from the injected services when the dialog is constructed.
 */
using System;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.BackstageView.AccountSettings
{
    public class LicenseInformationViewModel : DialogWindowBase
    {
        public LicenseInformationViewModel(IDialogService dialogService,
            IFileService fileService,
            ILicenseService licenseService,
            IMessageService messageService) : base(messageService)
        {
            EnsureArg.IsNotNull(licenseService, nameof(licenseService));
            EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            ApplicationLicenseInformation = new AppLicenseInformationViewModel(dialogService, fileService, licenseService, messageService);
            ModuleLicenseInformation = new ModuleLicenseInformationViewModel(dialogService, licenseService);
        }
        public object ApplicationLicenseInformation { get; }
        public IDisposable ModuleLicenseInformation { get; }
        
        /// <summary>
        /// Only the module view model is exposed as IDisposable and released here, before the base
        /// class disposes; the application view model is held as an object and is not disposed by
        /// this class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ModuleLicenseInformation?.Dispose();
            base.Dispose(disposing);
        }
    }
}
