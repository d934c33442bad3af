/*
 * Presents one group of recently used files as a sorted, bindable list. The constructor takes the
 * group's RecentlyUsedStatus key and derives a display name and a sort position from it. It then
 * subscribes to the group's source list, sorts it newest first, wraps each entry in a
 * RecentFileViewModel on the UI thread and binds the result into RecentFiles. Dispose ends that
 * subscription.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class RecentFileGroupViewModel : ReactiveObject, IDisposable
    {
        private readonly IDisposable _cleanup;
        private readonly ReadOnlyObservableCollection<RecentFileViewModel> _recentFiles;

        public RecentFileGroupViewModel(IRecentFileListViewModel parent, IGroup<RecentFileInfo, RecentlyUsedStatus> group, IMessageService messageService)
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(group, nameof(group));

            // Name comes from the enum member's description. Order is the member's numeric value,
            // so groups can be ranked by their enum values.
            Name = EnumHelper.GetEnumDescription(group.GroupKey);
            Order = (int)group.GroupKey;

            // With resetThreshold 50, the sort sends a full reset instead of single moves when a
            // change set holds more than 50 changes. messageService is not checked here and is
            // passed on to every item.
            var listCleanup = group.List
                .Connect()
                .Sort(SortExpressionComparer<RecentFileInfo>.Descending(x => x.LastOpened), SortOptions.None, resetThreshold: 50)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform(x => new RecentFileViewModel(parent, x, messageService))
                .Bind(out _recentFiles)
                .Subscribe();

            _cleanup = new CompositeDisposable(listCleanup);
        }

        public ReadOnlyObservableCollection<RecentFileViewModel> RecentFiles => _recentFiles;

        public string Name { get; }

        public int Order { get; }

        public void Dispose()
        {
            _cleanup?.Dispose();
        }
    }
}
