/*
 * Presents Azure subscriptions as a searchable list whose display name follows the sign-in state.
 * The constructor wires everything. Subscriptions from the Azure service are wrapped in view
 * models and kept in AllSubscriptions. Those whose IsVisible is true are sorted by name and bound
 * on the UI thread into Resources. Changes to the search text or its three option flags call
 * SearchResources after a pause. SearchResources either makes every subscription visible or asks
 * each one to search itself, and the resulting IsVisible changes flow back through the visibility
 * filter. All these pipelines are held in one disposable set that Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public sealed class CloudViewModel : GroupViewModel
    {
        /// <summary>
        /// Owns the subscription cache and every pipeline built in the constructor, so disposing it
        /// stops updates to Resources, DisplayName and searching together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        /// <summary>
        /// Filled by Bind in the constructor after ObserveOn the main-thread scheduler, so changes
        /// to Resources arrive on the UI thread.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;

        private ResourceViewModel _activeItem;
        private bool _matchCase;
        private bool _matchWholeWord;
        private string _searchText;
        private bool _useRegularExpressions;

        /// <summary>
        /// The resource pipeline order matters: AutoRefresh re-checks IsVisible when it changes,
        /// batching changes over 250 ms, so Filter can add or drop a subscription, and Sort then
        /// keeps Resources ordered by Name.
        /// </summary>
        public CloudViewModel(
            IAzureService azureService,
            IDialogService dialogService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            AzureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

            Icon = Glyphs.CloudLarge;

            // Clearing the text goes through the search pipeline, so after the throttle
            // SearchResources gets an empty string and makes every subscription visible.
            ClearSearchText = ReactiveCommand.Create(() => { SearchText = string.Empty; });

            // Track subscriptions
            AllSubscriptions = AzureService.Subscriptions
                                           .Connect()
                                           .Transform(viewModelFactory.CreateSubscriptionViewModel)
                                           .DisposeMany()
                                           .AsObservableCache()
                                           .DisposeWith(_cleanUp);

            // Track resources
            // NB: ISubscriptionViewModel doesn't implement IResourceViewModel, which
            // means that when we cast parents to children we lose the IResourceViewModel
            // interface. Instead, just using an explicit cast in the Select clause means
            // we'll propogate the IResourceViewModel all the way through to the bindings
            AllSubscriptions.Connect()
                            .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                            .Filter(x => x.IsVisible)
                            .Cast((ISubscriptionViewModel x) => (IResourceViewModel)x) // Propogate up
                            .Sort(SortExpressionComparer<IResourceViewModel>.Ascending(x => x.Name))
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Bind(out _visibleResources)
                            .Subscribe()
                            .DisposeWith(_cleanUp);

            // Update display name as sign in status changes
            this.WhenAnyValue(x => x.AzureService.IsSignedIn)
                .Select(x => x ? "Azure (Online)" : "Azure (Offline)")
                .BindTo(this, x => x.DisplayName)
                .DisposeWith(_cleanUp);

            // Update search
            this.WhenAnyValue(x => x.SearchText, x => x.MatchCase, x => x.MatchWholeWord, x => x.UseRegularExpressions)
                .Skip(2)
                .Throttle(TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler)
                .Subscribe(x => SearchResources(SearchText))
                .DisposeWith(_cleanUp);
        }

        public ResourceViewModel ActiveItem
        {
            get => _activeItem;
            set => this.RaiseAndSetIfChanged(ref _activeItem, value);
        }

        /// <summary>
        /// Keyed by subscription Guid; DisposeMany disposes each subscription view model when it
        /// leaves the source or when the cache is disposed.
        /// </summary>
        public IObservableCache<ISubscriptionViewModel, Guid> AllSubscriptions { get; }

        public IAzureService AzureService { get; }

        public ReactiveCommand<Unit, Unit> ClearSearchText { get; }

        public bool MatchCase 
        { 
            get => _matchCase; 
            set => this.RaiseAndSetIfChanged(ref _matchCase, value); 
        }

        public bool MatchWholeWord 
        { 
            get => _matchWholeWord; 
            set => this.RaiseAndSetIfChanged(ref _matchWholeWord, value); 
        }

        /// <summary>
        ///     Resources that are marked visible, tracked and bound to the UI
        /// </summary>
        public ReadOnlyObservableCollection<IResourceViewModel> Resources => _visibleResources;

        /// <summary>
        /// SearchText and the three match options share one throttled pipeline. Its first two
        /// emissions are skipped, and a search runs once one second passes with no further change
        /// to any of the four. The search always reads the current SearchText.
        /// </summary>
        public string SearchText 
        { 
            get => _searchText; 
            set => this.RaiseAndSetIfChanged(ref _searchText, value); 
        }

        public bool UseRegularExpressions 
        { 
            get => _useRegularExpressions; 
            set => this.RaiseAndSetIfChanged(ref _useRegularExpressions, value); 
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Combines the three flags. For example, MatchCase and UseRegularExpressions set with
        /// MatchWholeWord clear gives MatchCase | UseRegularExpressions, and all three clear gives
        /// None.
        /// </summary>
        private TextSearchOptions GetTextSearchOptions()
        {
            TextSearchOptions options = TextSearchOptions.None;

            if (MatchCase)
            {
                options |= TextSearchOptions.MatchCase;
            }

            if (MatchWholeWord)
            {
                options |= TextSearchOptions.MatchWholeWord;
            }

            if (UseRegularExpressions)
            {
                options |= TextSearchOptions.UseRegularExpressions;
            }

            return options;
        }

        private void SearchResources(string searchText)
        {
            // A null or empty query is not searched: every subscription is made visible again,
            // which restores the full list through the IsVisible filter.
            if (searchText.IsNullOrEmpty())
            {
                AllSubscriptions.Items.MakeAllVisible();
                return;
            }

            TextSearchOptions textSearchOptions = GetTextSearchOptions();

            // Each subscription applies the query itself, and its resulting IsVisible decides
            // whether it stays in Resources after the 250 ms refresh.
            foreach (ISubscriptionViewModel subscription in AllSubscriptions.Items)
            {
                subscription.Search(searchText, textSearchOptions);
            }
        }
    }
}
