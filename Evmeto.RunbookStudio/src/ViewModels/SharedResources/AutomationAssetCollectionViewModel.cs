using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.SharedResources
{
    /// <summary>
    /// A base class for a collection of Automation assets.
    /// </summary>
    /// <typeparam name="TModel">The type of the collection items.</typeparam>
    public abstract class AutomationAssetCollectionViewModel<TModel> : ResourceViewModel, IAutomationAssetCollection
        where TModel : CloudResource
    {
        /// <summary>
        /// These are only the visible resources, sorted by Name, and they are exposed as Children.
        /// The visibility pipeline batches IsVisible changes in 250 ms windows. A batch with more
        /// than 100 changes resets the sorted list instead of moving items one at a time. Updates
        /// reach the list on the main thread.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;

        /// <summary>
        /// This owns the asset cache and both subscriptions, so disposing it stops all updates to
        /// SyncStatus and Children.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        /// <summary>
        /// Initializes a new instance of the AutomationAssetCollectionViewModel class.
        /// </summary>
        /// <param name="name">The name of the collection.</param>
        /// <param name="automationAccount">The automation account view model which holds the collection.</param>
        /// <param name="messageService">The service which can be used to display messages to the user.</param>
        /// <param name="viewModelFactory">The view model factory which can construct a view model.</param>
        protected AutomationAssetCollectionViewModel(string name, IAutomationAccountViewModel automationAccount, IMessageService messageService, IViewModelFactory viewModelFactory) :
            base(name, messageService)
        {
            AutomationAccount = EnsureArg.IsNotNull(automationAccount, nameof(automationAccount));

            ExcludeFromSearch = true;

            // Each asset becomes a child view model keyed by its Name, so names must be unique
            // within the collection. DisposeMany disposes a child when it leaves the cache or when
            // the cache is disposed.
            AllResources = AutomationAccount.ConnectAssets<TModel>()
                .Transform(x => viewModelFactory.CreateResourceViewModel(automationAccount, x))
                .ChangeKey(x => x.Name)
                .DisposeMany()
                .AsObservableCache()
                .DisposeWith(_cleanUp);
            
            //Listen to all changes, and update the status
            AllResources
                .Connect()
                .Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .Do(_ =>
                    {
                        // Because of the throttle, a burst of changes such as a bulk load
                        // recomputes the status once, 500 ms after the last change, on the main
                        // thread.
                        SyncStatus = AllResources.Items.ResourceStatus();
                    }
                )
                .Subscribe().DisposeWith(_cleanUp);

            //Listen to resources changing visibility - this is done separately to reduce the number
            //of updates and refreshes that are required when updating a lot of resources in one hit.
            //Only changes which affect the resources show/hide state will cause a refresh which 
            //changes the ObservableCollection.
            AllResources
                .Connect()
                .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                .Filter(x => x.IsVisible)
                .Sort(SortExpressionComparer<IResourceViewModel>.Ascending(x => x.Name), resetThreshold: 100)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _visibleResources)
                .Subscribe()
                .DisposeWith(_cleanUp);
        }

        /// <inheritdoc />
        public IAutomationAccountViewModel AutomationAccount { get; }

        /// <inheritdoc />
        public override IEnumerable<IResourceViewModel> Children => _visibleResources;

        /// <inheritdoc />
        public bool CanCopy(CloudResource asset)
        {
            Ensure.That(asset, nameof(asset)).IsNotNull();

            // This needs an exact type match, so an asset of a type derived from TModel is
            // refused. The account must also allow the copy.
            return AutomationAccount.CanCopy(asset) && asset.GetType() == typeof(TModel);
        }

        /// <inheritdoc />
        public async Task CopyAssetAsync(VariableAsset variableAsset) =>
            await AutomationAccount.CopyAssetAsync(variableAsset);

        /// <inheritdoc />
        public async Task CopyAssetAsync(CredentialAsset credentialAsset) =>
            await AutomationAccount.CopyAssetAsync(credentialAsset);

        /// <inheritdoc />
        public async Task CopyAssetAsync(ConnectionAsset connectionAsset) =>
            await AutomationAccount.CopyAssetAsync(connectionAsset);

        /// <inheritdoc />
        public async Task CopyAssetAsync(RunbookAsset runbookAsset) =>
            await AutomationAccount.CopyAssetAsync(runbookAsset);

        /// <inheritdoc />
        public async Task CopyAssetAsync(ScheduleAsset scheduleAsset) =>
            await AutomationAccount.CopyAssetAsync(scheduleAsset);

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the cache also disposes every child view model through DisposeMany.
                _cleanUp.Dispose();
            }

            base.Dispose(true);
        }
    }
}
