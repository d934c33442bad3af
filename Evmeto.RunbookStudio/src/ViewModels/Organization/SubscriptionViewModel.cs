/*
 * Represents one Azure subscription in the resource tree. It builds a live cache of view models
 * for the automation accounts whose parent is this subscription, sets its own sync status from
 * theirs, and binds the visible accounts as its children. It also offers commands to copy the
 * subscription id, collapse the tree, switch Azure synchronization on or off, and update license
 * keys. Every reactive pipeline is registered in one CompositeDisposable, which Dispose releases
 * before the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class SubscriptionViewModel : ResourceViewModel, ISubscriptionViewModel
    {
        /// <summary>
        /// Shown as the tooltip only when the subscription is excluded from synchronization.
        /// </summary>
        private const string DisabledToolTip = "Synchronization with Azure has been disabled.";
        /// <summary>
        /// Filled by Bind in the constructor and returned by Children, so the tree sees adds,
        /// removes and reorders as they happen.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;
        private readonly CompositeDisposable _cleanUp;
        private readonly ILicenseService _licenseService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Null while synchronization is enabled, so no tooltip is shown.
        /// </summary>
        public string ToolTip { get; }

        /// <summary>
        /// The subscription's automation accounts become its children, sorted by name.
        /// </summary>
        public SubscriptionViewModel(
            Subscription subscription,
            IAzureService azureService,
            IDialogService dialogService,
            ILicenseService licenseService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
            : base(subscription?.Name, messageService)
        {
            Subscription = Ensure.Any.IsNotNull(subscription, nameof(subscription));
            AzureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _cleanUp = new CompositeDisposable();

            // Read once from the model; IsEnabled is get-only, so this view model does not follow
            // a later change to the exclusion flag.
            IsEnabled = !subscription.IsExcludedFromSynchronization;
            ToolTip = IsEnabled ? null : DisabledToolTip;

            CopySubscriptionId = ReactiveCommand.Create(OnCopySubscriptionId);
            CollapseAll = ReactiveCommand.Create(Collapse);
            UpdateLicenseKeys = ReactiveCommand.CreateFromTask(UpdateLicenseKeysAsync);
            // Observable.Return gives a can-execute value fixed at construction. Because IsEnabled
            // never changes, only one of Enable and Disable can ever run for this view model:
            // Enable when the subscription is excluded, Disable when it is not.
            Enable = ReactiveCommand.Create(() => AzureService.EnableSynchronization(Subscription), Observable.Return(!IsEnabled));
            Disable = ReactiveCommand.Create(() => AzureService.DisableSynchronization(Subscription), Observable.Return(IsEnabled));

            // Accounts are keyed by their id, as two accounts in different resource groups may
            // share a name. DisposeMany disposes each account view model when it leaves.
            AllResources = AzureService.AutomationAccounts
                                       .Connect(x => x.ParentId == subscription.Id)
                                       .Transform(viewModelFactory.CreateAutomationAccountViewModel)
                                       .ChangeKey((id, _) => id.ToString())
                                       .DisposeMany()
                                       .AsObservableCache()
                                       .DisposeWith(_cleanUp);

            // The subscription shows the most severe status of its accounts.
            AllResources.Connect()
                        .AutoRefresh(x => x.SyncStatus)
                        .Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                        .Subscribe(_ => SyncStatus = AllResources.Items.ResourceStatus())
                        .DisposeWith(_cleanUp);

            // Rechecks IsVisible when it changes, buffered for 250 ms, keeps only the visible
            // accounts, sorts them and moves the changes to the UI thread before binding, because
            // the bound collection feeds the tree view.
            AllResources.Connect()
                        .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                        .Filter(x => x.IsVisible)
                        .Sort(SortExpressionComparer<IResourceViewModel>.Ascending(x => x.Name))
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _visibleResources)
                        .Subscribe()
                        .DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Only the visible, sorted accounts are exposed; hidden ones stay in AllResources.
        /// </summary>
        public override IEnumerable<IResourceViewModel> Children => _visibleResources;
        public IAzureService AzureService { get; }
        public Subscription Subscription { get; }
        public ReactiveCommand<Unit, Unit> CopySubscriptionId { get; }
        public ReactiveCommand<Unit, Unit> CollapseAll { get; }
        public ReactiveCommand<Unit, Unit> UpdateLicenseKeys { get; }
        public ReactiveCommand<Unit, Unit> Enable { get; }
        public ReactiveCommand<Unit, Unit> Disable { get; }
        public bool IsEnabled { get; }

        protected override void Dispose(bool disposing)
        {
            // Disposing the composite ends all three account pipelines before the base class
            // cleans up.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Asks the license service which assets of this subscription it updated, writes each back
        /// to Azure in name order, and lists them as a numbered message. For example, assets named
        /// B and A give "1. A" and "2. B".
        /// </summary>
        private async Task UpdateLicenseKeysAsync()
        {
            try
            {
                var names = new List<string>();
                var updatedAssets = await _licenseService.UpdateLicenseKeysAsync(Subscription);

                foreach (var asset in updatedAssets.OrderBy(x => x.Name))
                {
                    // Writes happen one at a time; if one fails, the assets after it are not
                    // written and no success message appears.
                    await AzureService.CreateOrUpdateAutomationResource(asset);
                    // The number comes from the list's count before the add, so numbering starts
                    // at 1.
                    names.Add($"{names.Count + 1}. {asset.Name}");
                }
                if (updatedAssets.Any())
                {
                    var successMessage = $"The following connection assets were updated:{Environment.NewLine}" +
                                         string.Join(Environment.NewLine, names);
                    _dialogService.ShowInfo(successMessage, "Info");
                    return;
                }

                _dialogService.ShowInfo("No connection assets were updated.", "Info");
            }
            catch (CloudOperationException e)
            {
                var message = $"Failed to update license keys. {e.Message}";
                _dialogService.ShowError(message);
            }
        }

        private void OnCopySubscriptionId()
        {
            // The "D" format writes the id as 32 hex digits in hyphenated groups, without braces.
            MessageService.CopyTextToClipboard(Subscription.Id.ToString("D"));
        }
    }
}
