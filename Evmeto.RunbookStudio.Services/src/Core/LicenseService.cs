/*
 * Validates the application license and module license files kept in one folder, and exposes the
 * results as a reactive status object and an observable list of module licenses. Module
 * entitlements are resolved per module and subscription, cached until module licenses are next
 * revalidated, and written into connection assets as a license key field. A new application
 * license is validated in a temporary folder before it replaces the stored file, while a new
 * module license is copied in first and then every module file is revalidated. An Rx timer reruns
 * both validations every hour, application first and modules second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Flurl;
using Evmeto.Management.Common.Exception;
using Evmeto.Management.Common.Helper;
using Evmeto.Management.Common.Licensing.Model;
using Evmeto.Management.Common.Licensing.Validator;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Licensing;
using NLog;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// Deriving from ReactiveObject lets AppLicenseStatus raise change notifications through
    /// RaiseAndSetIfChanged.
    /// </summary>
    public sealed class LicenseService : ReactiveObject, ILicenseService
    {
        /// <summary>
        /// Key under which the resolved entitlement text is stored in a connection asset's
        /// FieldValues.
        /// </summary>
        private const string LicenseKeyField = "LicenseKey";

        public LicenseService(
            string licenseFolder,
            ICloudResourceStore cloudResources,
            IModulesService modules,
            IFileService fileService)
        {
            Ensure.Any.IsNotNull(modules, nameof(modules));
            _cloudResources = Ensure.Any.IsNotNull(cloudResources, nameof(cloudResources));
            _fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));
            _modules = EnsureArg.IsNotNull(modules, nameof(modules));
            LicenseFolder = EnsureArg.IsNotNull(licenseFolder, nameof(licenseFolder));
            // Read-only view over _moduleLicenses, so consumers observe changes but only
            // ValidateModuleLicensesImpl edits the list.
            SmartModuleLicenses = _moduleLicenses.AsObservableList();

            var cts = new CancellationTokenSource();
            // No validation runs synchronously here, so AppLicenseStatus keeps its invalid default
            // until a timer tick or an explicit validation call.
            StartPeriodicLicenseCheck(cts.Token);

            // Disposing releases the source list, its observable view and whatever token source
            // the serial disposable currently holds.
            _cleanUp = new CompositeDisposable(_moduleLicenses, SmartModuleLicenses, _cancelLicenseCheck);
        }

        public void Dispose() => _cleanUp.Dispose();

        /// <summary>
        /// Throws RunbookStudioException on any failure, wrapping the original message; on success
        /// it updates _appLicense and AppLicenseStatus directly.
        /// </summary>
        public void AddApplicationLicense(string licenseFile)
        {
            Logger.Info($"Adding Runbook Studio license {licenseFile}.");

            var cts = new CancellationTokenSource();
            // Assigning to the serial disposable disposes the source it held before; the new token
            // drives the timer restarted at the end.
            _cancelLicenseCheck.Disposable = cts;

            // The temporary folder holds only the incoming file, so the folder-based validator
            // judges that license alone and not the one already installed.
            var tempFolder = _fileService.CreateTempDirectory();
            try
            {
                // Validate the license before we accept it
                var fileName = Path.GetFileName(licenseFile);
                var tempFile = Path.Combine(tempFolder, fileName);
                // No overwrite is needed because the temporary folder was just created and is
                // empty.
                _fileService.CopyFile(licenseFile, tempFile, false);
                var (license, status) = ValidateAppLicense(tempFolder);

                // The new license is valid. Overwrite the existing license
                var licensePath = Path.Combine(LicenseFolder, fileName);
                // Reached only if validation did not throw, so an invalid file never replaces the
                // stored license.
                _fileService.CopyFile(licenseFile, licensePath, overWrite: true);
                _appLicense = license;
                AppLicenseStatus = status;
            }
            catch (Exception ex)
            {
                // Every exception type is caught, including IO and validation errors, and rethrown
                // as one RunbookStudioException; the finally block still removes the temporary
                // folder.
                var msg = $"Failed to add Runbook Studio license. {ex.Message}";
                Logger.Error(msg);
                throw new RunbookStudioException(msg);
            }
            finally { _fileService.DeleteDirectory(tempFolder, true); }

            // Skipped when the catch block rethrows, so a failed add does not restart the hourly
            // check.
            StartPeriodicLicenseCheck(cts.Token);
        }

        /// <summary>
        /// Unlike the application license, the file is copied into the license folder before any
        /// validation, so a file that fails revalidation stays in the folder; only
        /// LicensingException is wrapped, other exceptions propagate.
        /// </summary>
        public void AddModuleLicense(string licenseFile)
        {
            Logger.Info($"Adding module license file {licenseFile}.");

            try
            {
                // Copy the new license into the license folder, overwriting the old file
                var filename = Path.GetFileName(licenseFile);
                var licensePath = Path.Combine(LicenseFolder, filename);
                _fileService.CopyFile(licenseFile, licensePath, overWrite: true);

                // Validate all license files
                ValidateModuleLicensesImpl();
            }
            catch (LicensingException ex)
            {
                var msg = $"Failed to add module license file. {ex.Message}";
                Logger.Error(msg);
                throw new RunbookStudioException(msg);
            }
        }

        /// <summary>
        /// Assigning through RaiseAndSetIfChanged notifies subscribers only when the new status
        /// differs from the current one.
        /// </summary>
        public AppLicenseStatus AppLicenseStatus
        {
            get => _appLicenseStatusStatus;
            private set => this.RaiseAndSetIfChanged(ref _appLicenseStatusStatus, value);
        }

        /// <summary>
        /// Set only by ValidateApplicationLicense: empty after success, otherwise a message
        /// describing the failure.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The fingerprint is computed once, on first access, and reused.
        /// </summary>
        public string FingerPrint => _fingerprint.Value;

        /// <summary>
        /// Returns an empty string when the module is unknown, no entitlement is found, or
        /// validation throws LicensingException; a null account still throws from Ensure.
        /// </summary>
        public string GetModuleLicenseKey(string moduleName, AutomationAccount automationAccount)
        {
            try
            {
                Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));

                var sub = _cloudResources.FindById<Subscription>(automationAccount.ParentId);
                var license = ValidateModule(moduleName, sub);

                // When the optional holds no entitlement the key is an empty string.
                return license.HasValue ? license.Value.ToString() : string.Empty;
            }
            catch (LicensingException)
            {
                return string.Empty;
            }
        }

        public bool IsLicenseRequired(string moduleName)
        {
            // ValueOrDefault turns a missing lookup result into null, which the null-conditional
            // chain below carries through.
            var module = _modules.LookupModule(moduleName).ValueOrDefault();
            var type = module?.DiscoveryType;
            // True only when the module is found and its discovery type carries a ModuleId.
            return type?.ModuleId is not null;
        }

        public void RequestClientLicense()
        {
            try
            {
                // The query string carries the fingerprint as Device and Client as the license
                // type; a failed launch surfaces as RunbookStudioException.
                _ = Process.Start("https://licensing.example/runbook-studio-license-configuration-form"
                                      .AppendQueryParam("Device", FingerPrint)
                                      .AppendQueryParam("RBSLicenseType", "Client"));
            }
            catch (Win32Exception ex)
            {
                throw new RunbookStudioException(ex.Message);
            }
        }

        public void RequestModuleLicense()
        {
            try
            {
                // No device identifier is sent for module license requests.
                _ = Process.Start(new Uri("https://licensing.example/integration-module-license-configuration-form/").AbsoluteUri);
            }
            catch (Win32Exception ex)
            {
                throw new RunbookStudioException(ex.Message);
            }
        }

        public void RequestServerLicense()
        {
            try
            {
                // Here Device is the system GUID in D format, for example
                // 1b4e28ba-2fa1-11d2-883f-0016d3cca427, with Server as the license type.
                _ = Process.Start("https://licensing.example/runbook-studio-license-configuration-form/"
                                      .AppendQueryParam("Device", SystemId.ToString("D"))
                                      .AppendQueryParam("RBSLicenseType", "Server"));
            }
            catch (Win32Exception ex)
            {
                throw new RunbookStudioException(ex.Message);
            }
        }

        public IObservableList<SmartModuleLicense> SmartModuleLicenses { get; }

        public Guid SystemId => _systemId.Value;

        /// <summary>
        /// Asynchronously updates the license key for a connection asset.
        /// </summary>
        /// <param name="connectionAsset">The connection asset to add a license key to.</param>
        /// <exception cref="RunbookStudioException">Thrown if there is an error updating license keys.</exception>
        public async Task<bool> UpdateLicenseKeyAsync(ConnectionAsset connectionAsset)
        {
            // Returns false when the automation account, subscription or entitlement cannot be
            // found; ConnectionType is used as the module name for the lookup.
            try
            {
                Ensure.Any.IsNotNull(connectionAsset, nameof(connectionAsset));

                // The connection needs its parent account name to validate the license
                var automationAccount = _cloudResources.FindById<AutomationAccount>(connectionAsset.ParentId);
                if (automationAccount is null)
                {
                    Logger.Warn($"Could not update license key for {connectionAsset}. Automation account not found.");
                    return false;
                }

                var subscription = _cloudResources.FindById<Subscription>(automationAccount.ParentId);
                if (subscription is null)
                {
                    Logger.Warn($"Could not update license key for {connectionAsset}. Subscription not found.");
                    return false;
                }

                // Null when the module is unknown or has no ModuleId, in which case the asset is
                // left unchanged.
                var license = await ValidateModuleAsync(connectionAsset.ConnectionType, subscription);
                if (license is null)
                    return false;

                var licenseString = license.ToString();

                // Replaces any existing license key entry instead of adding a duplicate.
                connectionAsset.FieldValues[LicenseKeyField] = new ConnectionFieldValue(LicenseKeyField, licenseString);
                connectionAsset.MarkAsModifiedOnPrem();

                return true;
            }
            catch (LicensingException ex)
            {
                var msg = $"Failed to update license key for connection asset '{connectionAsset}'. {ex.Message}";
                Logger.Warn(msg);
                throw new RunbookStudioException(msg);
            }
        }

        /// <summary>
        /// Accounts are processed one after another, and the results hold only assets whose key was
        /// actually written.
        /// </summary>
        public async Task<List<ConnectionAsset>> UpdateLicenseKeysAsync(Subscription subscription)
        {
            var automationAccounts = _cloudResources.ListAutomationAccounts(subscription);
            var result = new List<ConnectionAsset>();

            foreach (var automationAccount in automationAccounts)
            {
                var updatedAssets = await UpdateLicenseKeysAsync(automationAccount);
                result.AddRange(updatedAssets);
            }

            return result;
        }

        /// <summary>
        /// A failure on one connection is logged and skipped so the remaining connections are still
        /// processed.
        /// </summary>
        public async Task<List<ConnectionAsset>> UpdateLicenseKeysAsync(AutomationAccount automationAccount)
        {
            var result = new List<ConnectionAsset>();
            var connections = _cloudResources.ListAssets<ConnectionAsset>(automationAccount);
            foreach (var connection in connections)
            {
                try
                {
                    if (await UpdateLicenseKeyAsync(connection))
                        result.Add(connection);
                }
                catch (RunbookStudioException ex)
                {
                    var msg = $"Failed to update license for connection asset {connection}. {ex.Message}";
                    Logger.Warn(msg);
                }
            }

            return result;
        }

        /// <summary>
        /// Validate a Runbook Studio license file.
        /// </summary>
        public async Task<bool> ValidateApplicationLicense()
        {
            try
            {
                await Task.Run(ValidateApplicationImpl);

                ErrorMessage = string.Empty;

                return true;
            }
            catch (LicensingException ex) when (ex.ErrorCode.EqualsIgnoreCase("LicenseExpired"))
            {
                ErrorMessage = $"License has expired. {ex.Message}";
                Logger.Warn(ErrorMessage);
                AppLicenseStatus = new AppLicenseStatus { IsValid = false, IsExpired = true };
                _appLicense = null;
                return false;
            }
            catch (LicensingException ex)
            {
                ErrorMessage = $"Unable to find a valid Runbook Studio license. {ex.Message}";
                Logger.Warn(ErrorMessage);
                AppLicenseStatus = new AppLicenseStatus { IsValid = false, IsExpired = false };
                _appLicense = null;
                return false;
            }
            catch (FileNotFoundException)
            {
                ErrorMessage = "Unable to find a valid Runbook Studio license. No license file was found.";
                Logger.Warn(ErrorMessage);
                AppLicenseStatus = new AppLicenseStatus { IsValid = false, IsExpired = false };
                _appLicense = null;
                return false;
            }
        }

        /// <summary>
        /// A LicensingException is logged at Info and turned into false; other exceptions
        /// propagate.
        /// </summary>
        public async Task<bool> ValidateModuleLicenses()
        {
            try
            {
                await Task.Run(ValidateModuleLicensesImpl);
                return true;
            }
            catch (LicensingException ex)
            {
                Logger.Info("Module license validation failed. " + ex.Message);
                return false;
            }
        }

        public async Task<Entitlement> ValidateModuleAsync(Guid moduleId, Subscription subscription)
        {
            // Moves the synchronous, cached validation onto the thread pool.
            return await Task.Run(() => ValidateModule(moduleId, subscription));
        }

        /// <summary>
        /// Validates the license for a particular automation account and module.
        /// </summary>
        /// <param name="moduleName">The module to query for.</param>
        /// <param name="automationAccount">The automation account that the module is listed against.</param>
        /// <returns>The validation status of the license.</returns>
        public async Task<Entitlement> ValidateModuleAsync(string moduleName, AutomationAccount automationAccount)
        {
            Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));

            var sub = _cloudResources.FindById<Subscription>(automationAccount.ParentId);

            return await ValidateModuleAsync(moduleName, sub);
        }

        /// <summary>
        /// Validates the license for a particular automation account and module.
        /// </summary>
        /// <param name="moduleName">The module to query for.</param>
        /// <param name="subscription">The subscription that the module is listed against.</param>
        /// <returns>The validation status of the license.</returns>
        public async Task<Entitlement> ValidateModuleAsync(string moduleName, Subscription subscription)
        {
            // Returns null without touching the validator when the module or its ModuleId is
            // unknown.
            var moduleId = _modules.LookupModule(moduleName).ValueOrDefault()?.DiscoveryType?.ModuleId;
            if (moduleId is null)
                return null;

            return await ValidateModuleAsync(moduleId.Value, subscription);
        }

        /// <summary>
        /// Both validations catch licensing failures themselves, so a bad license does not fault
        /// this task; the true result only gives SelectMany a value to emit.
        /// </summary>
        private async Task<bool> OnPeriodicLicenseCheck()
        {
            Logger.Info("Running periodic license check.");
            await ValidateApplicationLicense();
            await ValidateModuleLicenses();
            return true;
        }

        private void StartPeriodicLicenseCheck(CancellationToken cancellationToken)
        {
            // The first tick is one minute after the time returned by TopOfTheHour, then hourly;
            // if that moment has already passed, Observable.Timer fires immediately.
            var firstValidation = DateTimeOffset.Now.TopOfTheHour().AddMinutes(1);
            Observable.Timer(firstValidation, TimeSpan.FromHours(1))
                      .SelectMany(async _ => await OnPeriodicLicenseCheck())
                      .Subscribe(cancellationToken);
        }

        private void ValidateApplicationImpl()
        {
            Logger.Info("Validating Runbook Studio license...");

            // On failure the validator's exception leaves _appLicense and the status unchanged
            // here; ValidateApplicationLicense resets them in its catch blocks.
            var (license, status) = ValidateAppLicense(LicenseFolder);
            _appLicense = license;
            AppLicenseStatus = status;
        }

        /// <summary>
        /// Validate throws when no valid license exists, so the status built below always reports
        /// IsValid true and IsExpired false.
        /// </summary>
        private static Tuple<RunbookStudioLicense, AppLicenseStatus> ValidateAppLicense(string location)
        {
            var validator = new RunbookStudioLicenseValidator(location);
            var license = validator.Validate();
            var status = new AppLicenseStatus
            {
                IsValid = true,
                IsExpired = false,
                DaysRemaining = license.GetDaysRemaining(),
                ExpirationDate = license.GetLeastExpirationDate() ?? DateTime.MinValue,
                LicenseType = license.GetLicenseTypeName(),
                IsNearingExpiration = license.IsNearingExpiry(),
                IsStarterVersion = license.Type == RunbookStudioLicenseType.Starter
            };

            return Tuple.Create(license, status);
        }

        /// <summary>
        /// Validates the license for a particular automation account and module.
        /// </summary>
        /// <param name="moduleName">The module to query for.</param>
        /// <param name="subscription">The subscription that the module is listed against.</param>
        /// <returns>The validation status of the license.</returns>
        private Optional<Entitlement> ValidateModule(string moduleName, Subscription subscription)
        {
            // Missing modules and missing discovery types both end in null, with no validator
            // call.
            var moduleId = _modules.LookupModule(moduleName).ValueOrDefault()?.DiscoveryType?.ModuleId;
            return moduleId is null ? null : ValidateModule(moduleId.Value, subscription);
        }

        /// <summary>
        /// Validates the license for a particular automation account and module.
        /// </summary>
        /// <param name="moduleId">The module to query for.</param>
        /// <param name="subscription">The subscription that the module is listed against.</param>
        /// <returns>The validation status of the license.</returns>
        private Entitlement ValidateModule(Guid moduleId, Subscription subscription)
        {
            Logger.Info($"Validating license for module {moduleId} and subscription {subscription}...");

            // Finding the appropriate license can be slow
            var entitlementKey = new EntitlementKey(moduleId, subscription);
            if (_entitlementCache.TryGetValue(entitlementKey, out var entitlement))
            {
                return entitlement;
            }

            // The module id is passed upper-case in D format, for example
            // 1B4E28BA-2FA1-11D2-883F-0016D3CCA427, while the subscription and tenant ids keep the
            // default lower-case D format.
            entitlement = new ModuleLicenseValidator(LicenseFolder).Validate(
                    entitlementKey.ModuleId.ToString("D", System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant(),
                    entitlementKey.SubscriptionId.ToString("D", System.Globalization.CultureInfo.InvariantCulture),
                    entitlementKey.TenantId.ToString("D", System.Globalization.CultureInfo.InvariantCulture));

            // Whatever Validate returns, including null, is stored and returned on later calls
            // until the cache is cleared.
            _entitlementCache[entitlementKey] = entitlement;

            return entitlement;
        }

        /// <summary>
        /// Rebuilds the module license list from every file in the license folder and discards
        /// cached entitlements so they are re-read against the current files.
        /// </summary>
        private void ValidateModuleLicensesImpl()
        {
            var validator = new ModuleLicenseValidator(LicenseFolder);

            // Clearing and refilling inside one Edit publishes the rebuild to subscribers as a
            // single change set.
            _moduleLicenses.Edit(updater =>
            {
                updater.Clear();
                _entitlementCache.Clear();

                foreach (var license in validator.GetModules())
                {
                    // Licenses whose id is not a GUID are skipped silently, whereas malformed
                    // tenant or subscription ids below make Guid.Parse throw FormatException.
                    if (!Guid.TryParse(license.Id, out var moduleId))
                        continue;

                    var smartModuleLicense = new SmartModuleLicense(moduleId)
                    {
                        ModuleName = license.Name,
                        LicenseType = (SmartModuleLicenseType)Enum.Parse(typeof(SmartModuleLicenseType), license.Type.ToString()),
                        ExpiryTime = license.ExpiryDate?.ToUniversalTime(),
                        Tenants = license.TenantList.Tenants.Select(x => Guid.Parse(x.Id)).ToList(),
                        Subscriptions = license.SubscriptionList.Subscriptions.Select(x => Guid.Parse(x.Id)).ToList()
                    };

                    updater.Add(smartModuleLicense);
                }
            });
        }

        /// <summary>
        /// Holds the token source given to the timer started by AddApplicationLicense; replacing
        /// its content disposes the previous source.
        /// </summary>
        private readonly SerialDisposable _cancelLicenseCheck = new SerialDisposable();

        private readonly IDisposable _cleanUp;

        private readonly ICloudResourceStore _cloudResources;

        /// <summary>
        /// Filled by ValidateModule and emptied on every module revalidation.
        /// </summary>
        private readonly Dictionary<EntitlementKey, Entitlement> _entitlementCache = new Dictionary<EntitlementKey, Entitlement>();

        private readonly IFileService _fileService;

        /// <summary>
        /// Created on first use of FingerPrint through HidGenerator.CreateHidTextBlock.
        /// </summary>
        private readonly Lazy<string> _fingerprint = new Lazy<string>(HidGenerator.CreateHidTextBlock);
        
        /// <summary>
        /// Starts invalid, so AppLicenseStatus reports no valid license until a validation
        /// succeeds.
        /// </summary>
        private AppLicenseStatus _appLicenseStatusStatus = new AppLicenseStatus { IsValid = false };

        private readonly SourceList<SmartModuleLicense> _moduleLicenses = new SourceList<SmartModuleLicense>();

        private readonly IModulesService _modules;
        private readonly Lazy<Guid> _systemId = new Lazy<Guid>(UtilityCommands.GetSystemId);

        /// <summary>
        /// Set after a successful validation and reset to null when application validation fails.
        /// </summary>
        private RunbookStudioLicense _appLicense;

        /// <summary>
        /// Both the application validator and the module validator read from this folder.
        /// </summary>
        public string LicenseFolder { get; }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
