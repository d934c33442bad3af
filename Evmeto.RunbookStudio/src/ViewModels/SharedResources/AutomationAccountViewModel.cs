/*
 * Represents one Azure Automation account as a node in the resource tree, and acts on the assets
 * that belong to it. The constructor derives the connected and active flags from the Azure service
 * and builds the six asset collection nodes. It keeps them in a cache, which feeds both the
 * account's combined sync status and its visible, ordered children. The public methods copy assets
 * from other accounts into this one, delete assets after the user confirms, open runbooks as
 * documents, and pass add or edit work to the dialog service. All subscriptions and the cache are
 * held in one composite and released together when the view model is disposed.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.VersionControl;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using System.Reactive.Concurrency;

namespace Evmeto.RunbookStudio.ViewModels.SharedResources
{
    /// <summary>
    /// Tree node for a single automation account; every asset query and upload here is scoped to
    /// AutomationAccount, either by ParentId or by ownership.
    /// </summary>
    public sealed class AutomationAccountViewModel : ResourceViewModel, IAutomationAccountViewModel
    {
        /// <summary>
        /// Shown as the ToolTip only when the account is excluded from synchronization. IsEnabled
        /// never changes after construction, so the tooltip is chosen once.
        /// </summary>
        private const string DisabledToolTip = "Synchronization with Azure has been disabled.";

        /// <summary>
        /// Owns the connected-property helper, the ActiveAutomationAccount subscription, the
        /// resource cache and both cache pipelines. Dispose releases them all at once.
        /// </summary>
        private readonly CompositeDisposable _cleanUp;
        /// <summary>
        /// Filled by the binding at the end of the constructor with only the visible collections,
        /// sorted by Order and updated on the main thread scheduler; returned as Children.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visableResources;
        private readonly IRunbookSerializer _runbookSerializer;
        private readonly IViewModelFactory _viewModelFactory;

        /// <summary>
        /// Backs IsConnected. Before Connected produces its first value, it reads as false.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isConnected;
        /// <summary>
        /// Written only by the constructor's subscription to ActiveAutomationAccount, through the
        /// IsActive setter.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Creates the account's asset collections (runbooks, variables, credentials, connections,
        /// certificates and schedules) as its children.
        /// </summary>
        public AutomationAccountViewModel(
            AutomationAccount automationAccount,
            IAzureService azureService,
            IDialogService dialogService,
            IDocumentManager documentManager,
            IFileService fileService,
            ILicenseService licenseService,
            IMessageService messageService,
            IRunbookSerializer runbookSerializer,
            IViewModelFactory viewModelFactory)
            : base(automationAccount?.Name, messageService)
        {
            // The base call runs before this line and uses ?. on the account, so a null account
            // arrives here and fails with an Ensure exception rather than a
            // NullReferenceException.
            AutomationAccount = Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));
            AzureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            DialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            DocumentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            FileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            LicenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
            _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer, nameof(runbookSerializer));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _cleanUp = new CompositeDisposable();

            // Finds the parent subscription by the account's ParentId in the service's
            // subscription cache. ValueOrDefault gives null when it is not there, so Subscription
            // may be null.
            Subscription = AzureService.Subscriptions.Lookup(automationAccount.ParentId).ValueOrDefault();
            // Read once from the model. A later change to the exclusion flag is not seen by this
            // instance, nor by the tooltip or the commands built from it.
            IsEnabled = !automationAccount.IsExcludedFromSynchronization;
            ToolTip = IsEnabled ? null : DisabledToolTip;

            // A disabled account is not synchronized, so it counts as offline even when signed in.
            Connected = AzureService.WhenConnected.Select(x => x && IsEnabled);
            // ToProperty raises PropertyChanged for IsConnected each time Connected emits a new
            // value. Its helper is disposed with _cleanUp.
            _isConnected = Connected.ToProperty(this, x => x.IsConnected).DisposeWith(_cleanUp);

            // The account is marked active while it is the one chosen in the Azure service.
            AzureService.WhenAnyValue(x => x.ActiveAutomationAccount)
                        .Select(x => x != null && x.Id == AutomationAccount.Id)
                        .Subscribe(x => IsActive = x)
                        .DisposeWith(_cleanUp);

            // CollapseAll runs Collapse, which closes every collection and then the account
            // itself.
            CollapseAll = ReactiveCommand.Create(Collapse);
            UpdateLicenseKeys = ReactiveCommand.CreateFromTask(UpdateLicenseKeysAsync);
            // Observable.Return gives a single fixed value, so whether Enable or Disable can run
            // is settled here. Exactly one of the two can execute, depending on IsEnabled at
            // construction.
            Enable = ReactiveCommand.Create(() => AzureService.EnableSynchronization(AutomationAccount), Observable.Return(!IsEnabled));
            Disable = ReactiveCommand.Create(() => AzureService.DisableSynchronization(AutomationAccount), Observable.Return(IsEnabled));

            // Order fixes the position of each collection under the account.
            var all = new[]
            {
                viewModelFactory.CreateRunbookAssetsViewModel(this),
                viewModelFactory.CreateVariableAssetsViewModel(this),
                viewModelFactory.CreateCredentialAssetsViewModel(this),
                viewModelFactory.CreateConnectionAssetsViewModel(this),
                viewModelFactory.CreateCertificateAssetsViewModel(this),
                viewModelFactory.CreateScheduleAssetsViewModel(this)
            };
            // Positions follow the array: runbooks 0, variables 1, credentials 2, connections 3,
            // certificates 4, schedules 5. The sort in the children pipeline relies on these
            // numbers.
            for (var i = 0; i < all.Length; i++)
                all[i].Order = i;

            // DisposeMany disposes each collection with the cache.
            AllResources = all
                .AsObservableChangeSet(x => x.Name)
                .DisposeMany()
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            // The account shows the most severe status of its collections.
            AllResources
                .Connect()
                .AutoRefresh(x => x.SyncStatus)
                .Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .Subscribe(_ => SyncStatus = AllResources.Items.ResourceStatus())
                .DisposeWith(_cleanUp);

            // Builds Children. AutoRefresh re-evaluates a collection when its IsVisible changes,
            // buffering those changes for 250 ms. The filter then drops hidden collections and the
            // sort restores array order. For example, if variables and certificates become hidden,
            // Children becomes runbooks, credentials, connections, schedules. ObserveOn moves
            // updates to the UI thread before Bind writes _visableResources.
            AllResources
                .Connect()
                .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                .Filter(x => x.IsVisible)
                .Sort(SortExpressionComparer<IResourceViewModel>.Ascending(x => x.Order))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _visableResources)
                .Subscribe()
                .DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Walks AllResources rather than Children, so hidden collections are collapsed as well.
        /// The account itself is collapsed last.
        /// </summary>
        public override void Collapse()
        {
            AllResources.Items.ForEach(x => x.IsExpanded = false);
            IsExpanded = false;
        }

        #region Public Properties

        /// <summary>
        /// True only when the Azure service reports a connection and this account is enabled; a
        /// disabled account always reads false.
        /// </summary>
        public bool IsConnected => _isConnected.Value;

        /// <summary>
        /// Only the visible collections, in Order. Hidden ones stay in AllResources but are not
        /// returned here.
        /// </summary>
        public override IEnumerable<IResourceViewModel> Children => _visableResources;

        /// <summary>
        /// Null when the parent subscription was not in the service's cache at construction.
        /// </summary>
        public Subscription Subscription { get; }

        public ReactiveCommand<Unit, Unit> CollapseAll { get; }
        public ReactiveCommand<Unit, Unit> UpdateLicenseKeys { get; }
        public ReactiveCommand<Unit, Unit> Enable { get; }
        public ReactiveCommand<Unit, Unit> Disable { get; }

        /// <summary>
        /// The connected state combined with IsEnabled, exposed as a stream so that other code can
        /// react to it, not just read IsConnected.
        /// </summary>
        public IObservable<bool> Connected { get; }

        public IAzureService AzureService { get; }
        public IDialogService DialogService { get; }
        public IDocumentManager DocumentManager { get; }
        public IFileService FileService { get; }
        public ILicenseService LicenseService { get; }

        public AutomationAccount AutomationAccount { get; }

        /// <summary>
        /// Null while the account is enabled; otherwise the fixed disabled message.
        /// </summary>
        public string ToolTip { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// True only for assets from another account that are not certificates. An asset whose
        /// ParentId equals this account's Id, or any CertificateAsset, gives false. Throws if asset
        /// is null.
        /// </summary>
        public bool CanCopy(CloudResource asset)
        {
            Ensure.Any.IsNotNull(asset, nameof(asset));

            // Do not copy certificate assets
            return asset.ParentId != AutomationAccount.Id && !(asset is CertificateAsset);
        }

        /// <summary>
        /// Adds the activity only when the active document is a graphical runbook; otherwise the
        /// call does nothing and reports nothing.
        /// </summary>
        public void AddActivityToRunbook(Activity activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));

            // Resolve the runbook and add the activity
            if (DocumentManager.ActiveDocument is IGraphicalRunbookViewModel runbook)
                runbook.AddNewActivity(activity);
        }

        /// <summary>
        /// RaiseAndSetIfChanged notifies only when the value actually differs, so repeated
        /// identical updates from the Azure service raise no events.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set => this.RaiseAndSetIfChanged(ref _isActive, value);
        }

        /// <summary>
        /// Fixed at construction as the inverse of the account's exclusion from synchronization.
        /// </summary>
        public bool IsEnabled { get; }

        /// <summary>
        /// Passing null opens the dialog to add a certificate; passing an asset opens it to update
        /// that asset.
        /// </summary>
        public void CreateOrUpdateCertificate(CertificateAsset certificateAsset = null)
        {
            DialogService.ShowAddOrUpdateCertificateAssetDialog(AutomationAccount, certificateAsset);
        }

        /// <summary>
        /// Copies a connection from another account into this one. Steps: skip same-account copies,
        /// confirm any overwrite, check that the connection type exists here, clone and adopt the
        /// existing identity, strip unused fields, handle empty encrypted fields, update the
        /// license key, then upload. Only RunbookStudioException is turned into an error message.
        /// </summary>
        public async Task CopyAssetAsync(ConnectionAsset connectionAsset)
        {
            Ensure.Any.IsNotNull(connectionAsset, nameof(connectionAsset));

            try
            {
                // Do nothing is the parent account is the same
                if (connectionAsset.ParentId == ((CloudResource) AutomationAccount).Id)
                    return;

                // If we are overwriting an asset, prompt the user
                var existingAsset = this.FindAssetByName<ConnectionAsset>(connectionAsset.Name);
                // An existing asset marked DeletedOnPrem raises no prompt. It is still merged
                // below, so the copy takes over its Id.
                if (existingAsset != null && existingAsset.SyncStatus != SyncStatus.DeletedOnPrem)
                {
                    var message = $"The automation account already has a connection named '{connectionAsset.Name}'. Do you want to replace it?";
                    if (ShowYesNo(message) == MessageBoxResult.No)
                        return;
                }

                // It is possible the destination account does not support this connection type (maybe the Azure account is different or the integration module has been removed/updated)
                var connectionType = AzureService.FindConnectionType(AutomationAccount, connectionAsset.ConnectionType);
                // This exception is not a RunbookStudioException, so the catch below does not
                // handle it and it reaches the caller.
                if (connectionType == null)
                    throw new InvalidOperationException($"The automation account '{AutomationAccount}' does not support connections of type '{connectionAsset.ConnectionType}'. Please import the required integration module and try again.");

                // Copy the connection
                var copiedAsset = new ConnectionAsset(connectionAsset) { ParentId = ((CloudResource) AutomationAccount).Id };
                // After the merge, the copy carries the existing asset's OID, Id and cloud
                // timestamps, and is marked ModifiedOnPrem.
                if (existingAsset != null)
                {
                    // We are overwriting - preserve the existing asset properties as needed
                    MergeCopiedAssetWithExisting(copiedAsset, existingAsset);
                }

                // Connections from one module before version 1.10.0 erroneously persisted data for fields defined in other modules. Update the destination connection to remove any unused field data
                copiedAsset.CleanFieldValues(connectionType);

                // Connection cannot be edited in the Azure portal if it contains one or more encrysted fields (these cannot be copied)

                var encryptedFields = connectionType.Fields
                                                    .Where(field => field.IsEncrypted)
                                                    .Where(field => copiedAsset.FieldValues[field.Name].Value.IsNullOrEmpty())
                                                    .ToList();

                // The list holds encrypted fields of the connection type whose value in the copy
                // is null or empty. When it is empty, the copy goes straight to the license update
                // and upload.
                if (encryptedFields.Any())
                {
                    var result = ShowYesNoCancel("This connection has one or more encrypted fields. Would you like to provide values for these fields now?");
                    // No continues to upload with the encrypted fields empty. Cancel abandons the
                    // copy. Yes hands the unsaved copy to the connection dialog and returns
                    // without uploading here.
                    switch (result)
                    {
                        case MessageBoxResult.No:
                            break; // Copy without the encrypted values

                        case MessageBoxResult.Cancel:
                            return; // Cancel the copy operation

                        case MessageBoxResult.Yes:
                            CreateOrUpdateConnection(copiedAsset);
                            return;
                    }
                }

                // If this asset is connected to a license update the license key before saving
                await LicenseService.UpdateLicenseKeyAsync(copiedAsset);

                // For connections, the case may need to be changed based on an existing connection type
                await AzureService.CreateOrUpdateAutomationResource(copiedAsset);
            }
            catch (RunbookStudioException ex)
            {
                // The source connection is named in the message, and the exception text is
                // appended.
                var message = $"Failed to copy connection asset {connectionAsset}. {ex.Message}";
                ShowError(message);
            }
        }

        /// <summary>
        /// Copies a credential into this account: skip same-account copies, confirm any overwrite,
        /// clone and merge, then upload. If the source has no password, the copy goes to the
        /// credential dialog instead. Only CloudOperationException is reported.
        /// </summary>
        public async Task CopyAssetAsync(CredentialAsset credentialAsset)
        {
            Ensure.Any.IsNotNull(credentialAsset, nameof(credentialAsset));

            try
            {
                // Do nothing is the parent account is the same
                if (credentialAsset.ParentId == AutomationAccount.Id)
                    return;

                // If we are overwriting an asset, prompt the user
                var existingAsset = this.FindAssetByName<CredentialAsset>(credentialAsset.Name);
                // As with connections, an existing credential marked DeletedOnPrem is replaced
                // without a prompt.
                if (existingAsset != null && existingAsset.SyncStatus != SyncStatus.DeletedOnPrem)
                {
                    var message = $"The automation account already has a credential named '{credentialAsset}'. Do you want to replace it?";
                    if (ShowYesNo(message) == MessageBoxResult.No)
                        return;
                }

                // Copy the credential
                var copiedAsset = new CredentialAsset(credentialAsset) { ParentId = AutomationAccount.Id };
                // The merge makes the upload target the existing credential's Id instead of a new
                // identity.
                if (existingAsset != null)
                {
                    // We are overwriting - preserve the existing asset properties as needed
                    MergeCopiedAssetWithExisting(copiedAsset, existingAsset);
                }

                // The check is on the source credential's password. No abandons the copy entirely
                // and nothing is uploaded. Yes opens the credential dialog with the copy and
                // returns.
                if (credentialAsset.Password.IsNullOrEmpty())
                {
                    // The password cannot be copied, so the asset must be created in Azure by setting the password
                    if (ShowYesNo("The password for this credential asset is secure and cannot be copied. Would you like to enter a password now?") == MessageBoxResult.No)
                        return;

                    CreateOrUpdateCredential(copiedAsset);
                    return;
                }

                // For credentials, the case may need to be changed based on an existing credential
                await AzureService.CreateOrUpdateAutomationResource(copiedAsset);
            }
            catch (CloudOperationException ex)
            {
                var message = $"Failed to copy credential asset {credentialAsset}. {ex.Message}";
                ShowError(message);
            }
        }

        /// <summary>
        /// Copies a schedule into this account. Schedules have no secret values, so after the
        /// overwrite check and merge the copy is uploaded directly.
        /// </summary>
        public async Task CopyAssetAsync(ScheduleAsset scheduleAsset)
        {
            Ensure.Any.IsNotNull(scheduleAsset, nameof(scheduleAsset));

            try
            {
                // Do nothing is the parent account is the same
                if (scheduleAsset.ParentId == AutomationAccount.Id)
                    return;

                // If we are overwriting an asset, prompt the user
                var existingAsset = this.FindAssetByName<ScheduleAsset>(scheduleAsset.Name);
                // The prompt appears only when a live schedule with the same name exists; a
                // DeletedOnPrem one is silently reused.
                if (existingAsset != null && existingAsset.SyncStatus != SyncStatus.DeletedOnPrem)
                {
                    var message = $"The automation account already has a schedule named '{scheduleAsset}'. Do you want to replace it?";
                    if (ShowYesNo(message) == MessageBoxResult.No)
                        return;
                }

                // Copy the schedule
                var copiedAsset = new ScheduleAsset(scheduleAsset) { ParentId = AutomationAccount.Id };
                // Overwriting keeps the existing schedule's identity and cloud timestamps.
                if (existingAsset != null)
                {
                    // We are overwriting - preserve the existing asset properties as needed
                    MergeCopiedAssetWithExisting(copiedAsset, existingAsset);
                }

                // For schedules, the asset name case may need to change based on an existing schedule
                await AzureService.CreateOrUpdateAutomationResource(copiedAsset);
            }
            catch (CloudOperationException ex)
            {
                var message = $"Failed to copy schedule asset {scheduleAsset}. {ex.Message}";
                ShowError(message);
            }
        }

        /// <summary>
        /// Gives the copy the existing asset's OID, Id and cloud creation and modification times,
        /// so the upload replaces that entry rather than adding a second asset under the same name.
        /// ModifiedOnPrem marks the result as a local change.
        /// </summary>
        private static void MergeCopiedAssetWithExisting(CloudResource copy, CloudResource existing)
        {
            // This is in fact an overwrite - preserve the existing asset properties as needed
            copy.OID = existing.OID;
            copy.Id = existing.Id;
            copy.CloudCreationTime = existing.CloudCreationTime;
            copy.CloudModifiedTime = existing.CloudModifiedTime;
            copy.SyncStatus = SyncStatus.ModifiedOnPrem;
        }

        /// <summary>
        /// Copies a variable into this account. The same-account check sits outside the try, but it
        /// cannot throw a CloudOperationException. Encrypted variables whose value did not come
        /// across are routed to the variable dialog.
        /// </summary>
        public async Task CopyAssetAsync(VariableAsset variableAsset)
        {
            Ensure.Any.IsNotNull(variableAsset, nameof(variableAsset));

            // Do nothing is the parent account is the same
            if (variableAsset.ParentId == AutomationAccount.Id)
                return;

            try
            {
                // If we are overwriting an asset, prompt the user
                var existingAsset = this.FindAssetByName<VariableAsset>(variableAsset.Name);
                // A live variable with the same name needs confirmation; a DeletedOnPrem one does
                // not.
                if (existingAsset != null && existingAsset.SyncStatus != SyncStatus.DeletedOnPrem)
                {
                    var message = $"The automation account already has a variable named '{variableAsset.Name}'. Do you want to replace it?";
                    if (ShowYesNo(message) == MessageBoxResult.No)
                        return;
                }

                // Copy the variable
                var copiedAsset = new VariableAsset(variableAsset) { ParentId = AutomationAccount.Id };
                // The merge keeps the existing variable's identity, so the upload overwrites it.
                if (existingAsset != null)
                {
                    // We are overwriting - preserve the existing asset properties as needed
                    MergeCopiedAssetWithExisting(copiedAsset, existingAsset);
                }

                // An encrypted variable asset value cannot be copied - so the asset must be created in Azure without copying the value
                if (copiedAsset.IsEncrypted && variableAsset.Value == null)
                {
                    // The dialog is reached only when the copy is encrypted and the source value
                    // is null. No abandons the copy; Yes opens the variable dialog with the copy
                    // and returns without uploading.
                    if (ShowYesNo("The value of this variable asset is encrypted and cannot be copied. Would you like to enter a value now") == MessageBoxResult.No)
                        return;

                    CreateOrUpdateVariable(copiedAsset);
                    return;
                }

                // For variables, the case may need to be changed based on an existing variable
                await AzureService.CreateOrUpdateAutomationResource(copiedAsset);
            }
            catch (CloudOperationException ex)
            {
                // Reports cloud failures during lookup, merge or upload. Other exception types
                // reach the caller.
                var message = $"Failed to copy variable asset {variableAsset}. {ex.Message}";
                ShowError(message);
            }
        }

        /// <summary>
        /// A null connection opens the dialog to add one. The encrypted-field path of the
        /// connection copy passes its unsaved copy here.
        /// </summary>
        public void CreateOrUpdateConnection(ConnectionAsset connectionAsset = null)
        {
            DialogService.ShowAddOrUpdateConnectionAssetDialog(AutomationAccount, connectionAsset);
        }

        /// <summary>
        /// A null credential means add. The credential copy path passes its copy here when the
        /// password could not be carried over.
        /// </summary>
        public void CreateOrUpdateCredential(CredentialAsset credentialAsset = null)
        {
            DialogService.ShowAddOrUpdateCredentialAssetDialog(AutomationAccount, credentialAsset);
        }

        /// <summary>
        /// Unlike the other asset kinds, schedules use separate dialogs: an add dialog for null and
        /// the generic update dialog otherwise.
        /// </summary>
        public void CreateOrUpdateSchedule(ScheduleAsset scheduleAsset = null)
        {
            if (scheduleAsset == null)
                DialogService.ShowAddScheduleAssetDialog(AutomationAccount);
            else
                DialogService.ShowUpdateAssetDialog(AutomationAccount, scheduleAsset);
        }

        /// <summary>
        /// Writes IsEnabled and the modified mark onto the given schedule object before uploading
        /// it. If the upload throws, both changes stay on the object and only an error is shown.
        /// Pass false to disable.
        /// </summary>
        public async Task EnableScheduleAsync(ScheduleAsset scheduleAsset, bool isEnabled = true)
        {
            Ensure.Any.IsNotNull(scheduleAsset, nameof(scheduleAsset));

            try
            {
                scheduleAsset.IsEnabled = isEnabled;
                scheduleAsset.MarkAsModifiedOnPrem();
                await AzureService.CreateOrUpdateAutomationResource(scheduleAsset);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Faield to enable schedule. {ex.Message}");
            }
        }

        /// <summary>
        /// A null variable means add. The variable copy path passes its copy here when an encrypted
        /// value was missing.
        /// </summary>
        public void CreateOrUpdateVariable(VariableAsset variableAsset = null)
        {
            DialogService.ShowAddOrUpdateVariableAssetDialog(AutomationAccount, variableAsset);
        }


        /// <summary>
        /// Each DeleteAsync overload asks for confirmation with a resource string formatted with
        /// the asset's name. It removes the asset from Azure only on Yes.
        /// </summary>
        public async Task DeleteAsync(CertificateAsset certificate)
        {
            Ensure.Any.IsNotNull(certificate, nameof(certificate));

            try
            {
                var question = CommonStrings.ConfirmDeleteCertificate.FormatWith(certificate.Name);
                if (ShowYesNo(question) == MessageBoxResult.Yes)
                    await AzureService.RemoveAutomationResource(certificate);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Failed to remove certificate '{certificate}'. {ex.Message}");
            }
        }

        public async Task DeleteAsync(ConnectionAsset connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            try
            {
                var question = CommonStrings.ConfirmDeleteConnection.FormatWith(connection.Name);
                if (ShowYesNo(question) == MessageBoxResult.Yes)
                    await AzureService.RemoveAutomationResource(connection);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Failed to remove connection '{connection}'. {ex.Message}");
            }
        }

        public async Task DeleteAsync(CredentialAsset credential)
        {
            Ensure.Any.IsNotNull(credential, nameof(credential));

            try
            {
                var question = CommonStrings.ConfirmDeleteCredential.FormatWith(credential.Name);
                if (ShowYesNo(question) == MessageBoxResult.Yes)
                    await AzureService.RemoveAutomationResource(credential);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Failed to remove credential '{credential}'. {ex.Message}");
            }
        }

        /// <summary>
        /// The confirmation names the job schedule, while the error message names the runbook it
        /// belongs to.
        /// </summary>
        public async Task DeleteAsync(JobSchedule jobSchedule)
        {
            Ensure.Any.IsNotNull(jobSchedule, nameof(jobSchedule));
            Ensure.Any.IsNotNull(jobSchedule, nameof(jobSchedule));

            try
            {
                var question = CommonStrings.ConfirmDeleteJobSchedule.FormatWith(jobSchedule.Name);
                if (ShowYesNo(question) == MessageBoxResult.Yes)
                    await AzureService.RemoveAutomationResource(jobSchedule);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Failed to remove job schedule from runbook' {jobSchedule.RunbookName}'. {ex.Message}");
            }
        }

        /// <summary>
        /// Declining the prompt leaves the runbook untouched. Cloud failures are reported rather
        /// than thrown.
        /// </summary>
        public async Task DeleteAsync(RunbookAsset runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            try
            {
                var question = CommonStrings.ConfirmDeleteRunbook.FormatWith(runbook.Name);
                if (ShowYesNo(question) == MessageBoxResult.Yes)
                    await AzureService.RemoveAutomationResource(runbook);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Failed to remove runbook '{runbook}'. {ex.Message}");
            }
        }


        /// <summary>
        /// Ensure runs inside the try, but its exception is not a CloudOperationException, so a
        /// null schedule still throws to the caller.
        /// </summary>
        public async Task DeleteAsync(ScheduleAsset schedule)
        {
            try
            {
                Ensure.Any.IsNotNull(schedule, nameof(schedule));
                var question = CommonStrings.ConfirmDeleteSchedule.FormatWith(schedule.Name);
                if (ShowYesNo(question) == MessageBoxResult.Yes)
                    await AzureService.RemoveAutomationResource(schedule);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Failed to remove schedule '{schedule}'. {ex.Message}");
            }
        }

        /// <summary>
        /// Has no try/catch, so any exception from the removal reaches the caller instead of an
        /// error message.
        /// </summary>
        public async Task DeleteAsync(VariableAsset variable)
        {
            Ensure.Any.IsNotNull(variable, nameof(variable));

            var question = CommonStrings.ConfirmDeleteVariable.FormatWith(variable.Name);
            if (ShowYesNo(question) == MessageBoxResult.Yes)
                await AzureService.RemoveAutomationResource(variable);
        }

        /// <summary>
        /// Like the variable overload, removal failures are not caught here.
        /// </summary>
        public async Task DeleteAsync(Webhook webhook)
        {
            Ensure.Any.IsNotNull(webhook, nameof(webhook));

            var question = CommonStrings.ConfirmDeleteWebhook.FormatWith(webhook.Name);
            if (ShowYesNo(question) == MessageBoxResult.Yes)
                await AzureService.RemoveAutomationResource(webhook);
        }

        /// <summary>
        /// A null job schedule opens the dialog to attach a new schedule to the runbook; otherwise
        /// it edits the given one.
        /// </summary>
        public void CreateOrUpdateJobSchedule(RunbookAsset runbook, JobSchedule jobSchedule = null)
        {
            DialogService.ShowAddOrUpdateJobScheduleDialog(AutomationAccount, runbook, jobSchedule);
        }

        #region Asset Caches

        /// <summary>
        /// Filters the Azure service's shared cache down to items of type TAsset whose ParentId is
        /// this account, then casts them. Change sets are keyed by Guid, so additions, updates and
        /// removals flow through as the cache changes.
        /// </summary>
        public IObservable<IChangeSet<TAsset, Guid>> ConnectAssets<TAsset>() where TAsset : CloudResource
        {
            return AzureService.Connect(x => x is TAsset && x.ParentId == AutomationAccount.Id)
                               .Transform(x => (TAsset) x);
        }

        /// <summary>
        /// Same as ConnectAssets&lt;CertificateAsset&gt;, but converted with as. The type check in
        /// the predicate means the conversion never yields null.
        /// </summary>
        public IObservable<IChangeSet<CertificateAsset, Guid>> ConnectCertificates()
        {
            return AzureService.Connect(x => x is CertificateAsset && x.ParentId == AutomationAccount.Id)
                               .Transform(x => x as CertificateAsset);
        }

        public IObservable<IChangeSet<ConnectionAsset, Guid>> ConnectConnections()
        {
            return AzureService.Connect(x => x is ConnectionAsset && x.ParentId == AutomationAccount.Id)
                               .Transform(x => x as ConnectionAsset);
        }

        public IObservable<IChangeSet<CredentialAsset, Guid>> ConnectCredentials()
        {
            return AzureService.Connect(x => x is CredentialAsset && x.ParentId == AutomationAccount.Id)
                               .Transform(x => x as CredentialAsset);
        }

        /// <summary>
        /// Matches by IsOwnedBy rather than ParentId, then keeps only schedules whose RunbookName
        /// equals the runbook's name, ignoring case; for a runbook "Backup", a job schedule with
        /// RunbookName "backup" is kept. The true argument suppresses empty change sets.
        /// </summary>
        public IObservable<IChangeSet<JobSchedule, Guid>> ConnectJobSchedules(RunbookAsset runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            return AzureService.Connect(x => x is JobSchedule && x.IsOwnedBy(AutomationAccount))
                               .Transform(x => x as JobSchedule)
                               .Filter(x => x.RunbookName.EqualsIgnoreCase(runbook.Name), true);
        }

        /// <summary>
        /// Runbooks whose ParentId is this account, as a live change set.
        /// </summary>
        public IObservable<IChangeSet<RunbookAsset, Guid>> ConnectRunbooks()
        {
            return AzureService.Connect(x => x is RunbookAsset && x.ParentId == AutomationAccount.Id)
                               .Transform(x => x as RunbookAsset);
        }

        public IObservable<IChangeSet<ScheduleAsset, Guid>> ConnectSchedules()
        {
            return AzureService.Connect(x => x is ScheduleAsset && x.ParentId == AutomationAccount.Id)
                               .Transform(x => x as ScheduleAsset);
        }

        public IObservable<IChangeSet<VariableAsset, Guid>> ConnectVariables()
        {
            return AzureService.Connect(x => x is VariableAsset && x.ParentId == AutomationAccount.Id)
                               .Transform(x => x as VariableAsset);
        }

        /// <summary>
        /// Follows the same pattern as job schedules: ownership by this account, then a
        /// case-insensitive match on the runbook name.
        /// </summary>
        public IObservable<IChangeSet<Webhook, Guid>> ConnectWebhooks(RunbookAsset runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            return AzureService.Connect(x => x is Webhook && x.IsOwnedBy(AutomationAccount))
                               .Transform(x => x as Webhook)
                               .Filter(x => x.RunbookName.EqualsIgnoreCase(runbook.Name), true);
        }

        /// <summary>
        /// The name must be non-empty. The lookup is limited to this account, and the copy methods
        /// treat a null result as no name conflict.
        /// </summary>
        public T FindAssetByName<T>(string name) where T : CloudResource
        {
            Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            return AzureService.LookupByName<T>(AutomationAccount, name);
        }

        /// <summary>
        /// Equivalent to FindAssetByName&lt;ScheduleAsset&gt; with the same non-empty check.
        /// </summary>
        public ScheduleAsset LookupScheduleByName(string scheduleName)
        {
            Ensure.String.IsNotNullOrEmpty(scheduleName, nameof(scheduleName));
            return AzureService.LookupByName<ScheduleAsset>(AutomationAccount, scheduleName);
        }

        #endregion

        /// <summary>
        /// Shows a busy overlay while the published runbook is read. The using block removes the
        /// overlay even if an exception escapes. The document title is the runbook name followed by
        /// the account name, for example "Backup (Prod)". Only RunbookStudioException is reported.
        /// </summary>
        public async Task OpenRunbookAsync(RunbookAsset runbookAsset)
        {
            using (MessageService.ActivateBusyOverlay("Opening runbook ..."))
            {
                try
                {
                    var runbook = await _runbookSerializer.DeserializePublishedRunbookAsync(runbookAsset);
                    var model = _viewModelFactory.CreateRunbookViewModel(runbook);
                    model.DisplayName = runbook.Name + " (" + Name + ")";
                    // Keeping the asset on the document links the opened view model back to the
                    // runbook in Azure.
                    model.RunbookAsset = runbookAsset;
                    DocumentManager.Open(model);
                }
                catch (RunbookStudioException ex)
                {
                    ShowError("Failed to open runbook. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same flow as OpenRunbookAsync, but it reads the draft content instead of the published
        /// one.
        /// </summary>
        public async Task OpenRunbookDraftAsync(RunbookAsset runbookAsset)
        {
            using (MessageService.ActivateBusyOverlay("Opening runbook draft ..."))
            {
                try
                {
                    var runbook = await _runbookSerializer.DeserializeDraftRunbookAsync(runbookAsset);
                    var model = _viewModelFactory.CreateRunbookViewModel(runbook);
                    model.DisplayName = runbook.Name + " (" + Name + ")";
                    model.RunbookAsset = runbookAsset;
                    DocumentManager.Open(model);
                }
                catch (RunbookStudioException ex)
                {
                    ShowError("Failed to open runbook draft. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The start dialog returns a nullable job that has no value when the user cancels. Only a
        /// real job goes on to the live job dialog.
        /// </summary>
        public void StartRunbookJob(RunbookAsset runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // prompts the user to enter any job parameter values 
            var job = DialogService.ShowStartRunbookJobDialog(runbook);
            if (job.HasValue) // is true if use did not press cancel button
            {
                //start the job and display live job dialog
                DialogService.ShowRunbookJobDialog(AutomationAccount, runbook, job.Value);
            }
        }

        //show the Start Test Job dialog
        public void StartRunbookTestJob(RunbookAsset runbook)
        {
            // Opens the test job dialog without a null check or any account-specific arguments.
            DialogService.ShowRunbookTestJobDialog(runbook);
        }
      
        /// <summary>
        /// Shows the error and then rethrows, so callers such as command handlers also see the
        /// failure.
        /// </summary>
        public async Task PublishRunbookAsync(RunbookAsset runbook)
        {
            try
            {
                await AzureService.PublishRunbook(runbook);
            }
            catch (RunbookStudioException ex)
            {
                ShowError("Failed to publish runbook '" + runbook.Name + "'. " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The webhook URI is generated before the dialog opens, so a failure to create it stops
        /// the dialog from appearing.
        /// </summary>
        public async Task AddWebhookAsync(RunbookAsset runbook)
        {
            var uri = await CreateWebhookUriAsync();
            DialogService.ShowAddWebhookDialog(AutomationAccount, runbook, uri);
        }

        /// <summary>
        /// The busy cursor stays up until the generated URI has been awaited, and is cleared even
        /// if generation throws.
        /// </summary>
        private async Task<Uri> CreateWebhookUriAsync()
        {
            using (MessageService.ShowBusyCursor())
            {
                return await AzureService.GenerateAutomationWebhookUri(AutomationAccount);
            }
        }

        public void UpdateWebhook(RunbookAsset runbook, Webhook webhook)
        {
            DialogService.ShowUpdateWebhookDialog(AutomationAccount, runbook, webhook);
        }

        /// <summary>
        /// Sends the asset as it stands to Azure. Failures are not caught here.
        /// </summary>
        public async Task UploadAssetAsync(CloudResource asset)
        {
            Ensure.Any.IsNotNull(asset, nameof(asset));
            await AzureService.CreateOrUpdateAutomationResource(asset);
        }

        /// <summary>
        /// Refreshes the asset from Azure. Exceptions reach the caller.
        /// </summary>
        public async Task DownloadAssetAsync(CloudResource asset)
        {
            Ensure.Any.IsNotNull(asset, nameof(asset));
            await AzureService.DownloadAutomationResource(asset);
        }

        /// <summary>
        /// Copies a runbook into this account. System runbooks are skipped without any message, and
        /// a live runbook with the same name needs confirmation. The clone is then uploaded as new
        /// content or as an overwrite.
        /// </summary>
        public async Task CopyAssetAsync(RunbookAsset runbookAsset)
        {
            Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));

            // Do not copy system runbooks between accounts (e.g OMS Export)
            if (runbookAsset.RunbookState == RunbookState.System)
                return;

            try
            {
                // Check to see if a runbook by the same name already exists in the destination account
                var existingAsset = this.FindAssetByName<RunbookAsset>(runbookAsset.Name);
                if (existingAsset != null && existingAsset.SyncStatus != SyncStatus.DeletedOnPrem)
                {
                    // Prompt the user if they really want to copy over it
                    var message = $"The automation account already has a runbook named '{runbookAsset}'. Do you want to replace it?";
                    if (ShowYesNo(message) == MessageBoxResult.No)
                        return;
                }

                // Clone the runbook
                var copiedAsset = new RunbookAsset(runbookAsset) { ParentId = AutomationAccount.Id };
                // Unlike MergeCopiedAssetWithExisting, only OID and Id are kept here; the cloud
                // timestamps come from the source clone.
                if (existingAsset != null)
                {
                    // We are overwriting - preserve the existing asset properties as needed
                    copiedAsset.OID = existingAsset.OID;
                    copiedAsset.Id = existingAsset.Id;
                    copiedAsset.SyncStatus = SyncStatus.ModifiedOnPrem;
                }

                await AzureService.CreateOrUpdateAutomationResource(copiedAsset);
            }
            catch (CloudOperationException ex)
            {
                ShowError($"Failed to copy runbook {runbookAsset}. {ex.Message}");
            }
        }

        /// <summary>
        /// Update license keys for <see cref="ConnectionAsset"/> and <seealso cref="CredentialAsset"/> associated to this <see cref="AutomationAccount"/>
        /// </summary>
        /// <returns></returns>
        public async Task UpdateLicenseKeysAsync()
        {
            // Asks the license service which assets of this account need new keys, then uploads
            // them one by one. Finally it shows either a numbered list of the updated assets or a
            // message that none were updated.
            try
            {
                ApplicationStatus.IsBusy();

                // Holds the numbered lines for the summary. Each number is the list's count plus
                // one at the time the line is added.
                List<string> names = new List<string>();

                // Retrieve updated assets
                var updatedAssets = await LicenseService.UpdateLicenseKeysAsync(AutomationAccount);
                // Sorting by name fixes both the upload order and the numbering. Updated assets
                // "Zeta" and "Alpha" upload Alpha first and list as "1. Alpha", "2. Zeta". If an
                // upload throws, the loop stops and earlier uploads remain in place.
                foreach (var asset in updatedAssets.OrderBy(x => x.Name))
                {
                    await AzureService.CreateOrUpdateAutomationResource(asset);
                    names.Add($"{names.Count + 1}. {asset.Name}");
                }

                // An empty result still gives feedback, so the user knows the command ran.
                if (updatedAssets.Any())
                {
                    string message = $"The following connection assets were updated:{Environment.NewLine}{string.Join(Environment.NewLine, names)}";
                    DialogService.ShowInfo(message, "Info");
                }
                else
                {
                    DialogService.ShowInfo("No connection assets were updated.", "Info");
                }
            }
            catch (RunbookStudioException ex)
            {
                // Any RunbookStudioException, from the license service or from an upload, ends
                // here. No summary of assets that were already uploaded is shown.
                string message = $"Failed to update license keys. {ex.Message}";
                DialogService.ShowError(message);
            }
        }

        /// <summary>
        /// Releasing _cleanUp ends every subscription and disposes the resource cache, which
        /// disposes each asset collection through DisposeMany. The base class is disposed
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }
}
