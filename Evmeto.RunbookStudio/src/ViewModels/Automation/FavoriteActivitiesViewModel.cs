/*
 * Builds the favourites node of the resource tree: each favourite from the discovery service
 * becomes a view model, and the visible ones are exposed as Children, sorted by name. The
 * published source feeds a cache that disposes a view model when its favourite is removed. A
 * second pipeline filters that cache and binds it to a collection on the main thread. The
 * subscriptions and the source connection are held in one CompositeDisposable, released by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class FavoriteActivitiesViewModel : ResourceViewModel
    {
        #region Private Members
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        #endregion

        #region Constructor

        public FavoriteActivitiesViewModel(IDiscoveryService discoveryService, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base("FAVORITES", messageService)
        {
            EnsureThat.Ensure.Any.IsNotNull(discoveryService);

            ExcludeFromSearch = true;

            // Publish shares the transformed stream and keeps it inactive until Connect is called
            // at the end of the constructor, so the cache is subscribed before any favourite
            // flows.
            var resourceCache = discoveryService.Favorites.Connect()
                .Transform(x => (IResourceViewModel)viewModelFactory.CreateFavoriteViewModel(x))
                .Publish();

            AllResources = resourceCache.DisposeMany().AsObservableCache().DisposeWith(_cleanUp);

            // AutoRefresh re-applies the filter when an item's IsVisible changes, batching changes
            // within 250 ms; Bind resets the collection instead of applying item changes when a
            // change set exceeds 25.
            AllResources
                .Connect((Func<IResourceViewModel, bool>) null, true)
                .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                .Filter(x => x.IsVisible, true)
                .Sort(SortExpressionComparer<IResourceViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _visibleResources, 25)
                .Subscribe()
                .DisposeWith(_cleanUp);

            _cleanUp.Add(resourceCache.Connect());
        }
        #endregion

        #region Public Methods

        public override IEnumerable<IResourceViewModel> Children => _visibleResources;
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
}
