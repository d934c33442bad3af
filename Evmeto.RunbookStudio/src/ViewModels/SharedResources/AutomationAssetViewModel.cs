using System.Reactive;
using System;
using System.Globalization;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;
namespace Evmeto.RunbookStudio.ViewModels.SharedResources
{
    /// <summary>
    /// A base class for view models which represent Azure Automation Assets.
    /// </summary>
    public abstract class AutomationAssetViewModel : ResourceViewModel
    {
        /// <summary>
        /// This holds the IsConnected property helper, so its subscription to the account ends on
        /// dispose.
        /// </summary>
        private readonly IDisposable _cleanUp;

        private readonly ObservableAsPropertyHelper<bool> _isConnected;

        /// <summary>
        /// Initializes an instance of the AutomationAssetViewModel class.
        /// </summary>
        /// <param name="automationAccount">The parent Automation Account view model.</param>
        /// <param name="automationAsset">The asset being represented by this view model.</param>
        /// <param name="messageService">If provided, user message are written here. If not provided, a new MessageService is used.</param>
        protected AutomationAssetViewModel(IAutomationAccountViewModel automationAccount, CloudResource automationAsset, IMessageService messageService) : base(automationAsset?.Name, messageService)
        {
            AutomationAccount = Ensure.That(automationAccount, nameof(automationAccount)).IsNotNull().Value;
            // The base constructor received a null-safe name; this check is what rejects a null
            // asset.
            Asset = Ensure.That(automationAsset, nameof(automationAsset)).IsNotNull().Value;

            // These values are copied once at construction. Later changes to the asset are not
            // reflected here.
            SyncStatus = automationAsset.SyncStatus;
            StatusMessage = automationAsset.StatusMessage;
            // The time is converted to local time and formatted with the invariant "G" pattern
            // (MM/dd/yyyy HH:mm:ss). It stays null when no cloud time is set.
            CloudModifiedTime = automationAsset.CloudModifiedTime?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture);
            // Unlike the cloud time, a missing local time shows as "Never".
            LocalModifiedTime = automationAsset.LocalModifiedTime?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "Never";

            // IsConnected follows the account's IsConnected value, and the commands below depend
            // on it.
            _isConnected = this.WhenAnyValue(x => x.AutomationAccount.IsConnected).ToProperty(this, x => x.IsConnected);

            Delete = ReactiveCommand.CreateFromTask(OnDelete);
            // Command failures are shown through ShowError instead of going to ReactiveUI's
            // default exception handler.
            Delete.ThrownExceptions.Subscribe(ShowError);

            CreateOrUpdate = ReactiveCommand.Create(OnCreateOrUpdate);
            CreateOrUpdate.ThrownExceptions.Subscribe(ShowError);

            // Only Download and Upload are gated on the connection. Delete and CreateOrUpdate stay
            // enabled while offline.
            var isConnected = this.WhenAnyValue(x => x.IsConnected);
            
            Download = ReactiveCommand.CreateFromTask(OnDownload, isConnected);
            Download.ThrownExceptions.Subscribe(ShowError);

            Upload = ReactiveCommand.CreateFromTask(OnUpload, isConnected);
            Upload.ThrownExceptions.Subscribe(ShowError);

            _cleanUp = _isConnected;
         }

        /// <summary>
        /// Gets the parent automation account view model.
        /// </summary>
        public IAutomationAccountViewModel AutomationAccount { get; }

        /// <summary>
        /// Gets the time on the cloud when this asset was last modified.
        /// </summary>
        public string CloudModifiedTime { get; }

        /// <summary>
        /// Gets the time on the local machine when this asset was last modified.
        /// </summary>
        public string LocalModifiedTime { get; }

        /// <summary>
        /// Gets the reactive command which can be used to add or replace the resource in the database, without updating the cloud resource.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CreateOrUpdate { get; }

        /// <summary>
        /// Gets the reactive command which can be invoked to delete this resource
        /// </summary>
        public ReactiveCommand<Unit, Unit> Delete { get; }

        /// <summary>
        /// Gets the reactive command which can be invoked to download this resource
        /// </summary>
        public ReactiveCommand<Unit, Unit> Download { get; }

        /// <summary>
        /// Gets a value indicating whether the parent Azure environment is connected.
        /// </summary>
        public bool IsConnected => _isConnected.Value;

        /// <summary>
        /// Gets the reactive command which can be invoked to upload this resource
        /// </summary>
        public ReactiveCommand<Unit, Unit> Upload { get; }

        /// <summary>
        /// Gets the asset wrapped by this view model.
        /// </summary>
        protected CloudResource Asset { get; }

        /// <summary>
        /// Returns a value indicating whether this asset can be copied to another automation account.
        /// </summary>
        public virtual bool CanCopy(IAutomationAssetCollection destination) => false;

        /// <summary>
        /// Copy the asset to another automation account.
        /// </summary>
        /// <param name="destination">The AutomationAssetsCollectionViewModel representing the destination.</param>
        public virtual Task CopyAssetAsync(IAutomationAssetCollection destination) => Task.CompletedTask;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // This ends the IsConnected subscription before the base class disposes.
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Action to take when user requests to create or update
        /// </summary>
        protected virtual void OnCreateOrUpdate()
        {
        }

        /// <summary>
        /// Action to take when user requests to download
        /// </summary>
        private async Task OnDownload()
        {
            // The underlying model is passed, not this view model.
            await AutomationAccount.DownloadAssetAsync(Asset);
        }

        /// <summary>
        /// Action to take when user requests to upload
        /// </summary>
        private async Task OnUpload()
        {
            await AutomationAccount.UploadAssetAsync(Asset);
        }

        /// <summary>
        /// Action to take when user requests to delete
        /// </summary>
        protected abstract Task OnDelete();
    }
}
