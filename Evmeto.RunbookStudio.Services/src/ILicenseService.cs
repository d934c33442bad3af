/*
 * Contract for application and module licensing. It exposes license status, error text,
 * fingerprint and system id, and an observable list of module licenses. Its members add license
 * files, request licenses, validate them asynchronously and update license keys held in connection
 * assets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Services.Core;

namespace Evmeto.RunbookStudio.Services
{
    public interface ILicenseService : IDisposable
    {
        AppLicenseStatus AppLicenseStatus { get; }

        string ErrorMessage { get; }

        string FingerPrint { get; }

        IObservableList<SmartModuleLicense> SmartModuleLicenses { get; }

        Guid SystemId { get; }

        void AddApplicationLicense(string licenseFile);

        void AddModuleLicense(string licenseFile);

        /// <summary>
        /// The key is looked up per module name and automation account.
        /// </summary>
        string GetModuleLicenseKey(string moduleName, AutomationAccount automationAccount);

        void RequestClientLicense();

        void RequestModuleLicense();

        void RequestServerLicense();

        /// <summary>
        /// Returns whether the single connection asset was updated.
        /// </summary>
        Task<bool> UpdateLicenseKeyAsync(ConnectionAsset connectionAsset);

        /// <summary>
        /// The overloads cover a subscription or an automation account and return the affected
        /// connection assets.
        /// </summary>
        Task<List<ConnectionAsset>> UpdateLicenseKeysAsync(Subscription subscription);

        Task<List<ConnectionAsset>> UpdateLicenseKeysAsync(AutomationAccount automationAccount);

        Task<bool> ValidateApplicationLicense();

        Task<bool> ValidateModuleLicenses();
    }
}
