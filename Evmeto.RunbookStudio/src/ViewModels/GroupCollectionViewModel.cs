/*
 * Keeps the group view models of a parent screen in insertion-key order and exposes only the
 * visible ones as Groups. Add puts each group into a keyed SourceCache, and a sorted, transformed
 * cache built from it feeds a filtered binding on the main thread. SelectedGroupIndex is pushed to
 * the parent. A watcher on Groups turns a selection of -1 into 0 once any group is visible.
 * Dispose tears down the caches and subscriptions, while a closing deactivation disposes the
 * visible groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public sealed class GroupCollectionViewModel : RunbookStudioScreen, IGroupCollectionViewModel
    {
        private readonly SourceCache<KeyValuePair<int, IGroupViewModel>, int> _cache;
        private readonly CompositeDisposable _cleanUp;
        private readonly ReadOnlyObservableCollection<IGroupViewModel> _visibleGroups;

        private int _selectedGroupIndex;

        public GroupCollectionViewModel(string displayName, IHasTaskScreen parent, IMessageService messageService)
            : base(messageService, displayName)
        {
            this.WhenAnyValue(x => x.SelectedGroupIndex)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(parent, x => x.SelectedGroupIndex);

            _cache = new SourceCache<KeyValuePair<int, IGroupViewModel>, int>(x => x.Key);
            // DisposeMany disposes each group when it leaves this cache or when the cache is torn
            // down, so a removed group needs no separate cleanup.
            var groups = _cache
                .Connect()
                .Sort(SortExpressionComparer<KeyValuePair<int, IGroupViewModel>>.Ascending(x => x.Key))
                .Transform(x => x.Value)
                .DisposeMany()
                .AsObservableCache();

            // AutoRefresh re-runs the IsVisible filter whenever a group toggles that property;
            // without it, a group hidden after being added would stay in Groups.
            var visibleGroups = groups
                .Connect()
                .AutoRefresh(x => x.IsVisible)
                .Filter(x => x.IsVisible)
                .ObserveOnMainThread()
                .Bind(out _visibleGroups)
                .Subscribe();

            var defaultSelected = Groups
                .ToObservableChangeSet()
                .ObserveOnMainThread()
                .ToCollection()
                .Do(SelectDefaultIfNecessary)
                .Subscribe();

            _cleanUp = new CompositeDisposable(_cache, groups, visibleGroups, defaultSelected);
        }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }

        public void Add(IGroupViewModel designer)
        {
            EnsureThat.Ensure.Any.IsNotNull(designer, nameof(designer));
            _cache.Edit(updater =>
            {
                // Keys follow the current count, so with two groups present the new one gets key 3
                // and sorts after them.
                var key = _cache.Count + 1;
                _cache.AddOrUpdate(new KeyValuePair<int, IGroupViewModel>(key, designer));
            });
        }

        public int SelectedGroupIndex
        {
            get => _selectedGroupIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedGroupIndex, value);
        }

        public ReadOnlyObservableCollection<IGroupViewModel> Groups => _visibleGroups;

        public override string ToString()
        {
            return DisplayName;
        }

        protected override void OnDeactivate(bool close)
        {
            if (!close)
            {
                return;
            }

            foreach (var group in Groups)
            {
                group.Dispose();
            }
        }

        private void SelectDefaultIfNecessary(IEnumerable<IGroupViewModel> designers)
        {
            // Only a selection of -1 is replaced; the field starts at 0, so this acts only after
            // something has set -1.
            if (SelectedGroupIndex == -1 && designers.Any())
            {
                SelectedGroupIndex = 0;
            }
        }
    }
}
