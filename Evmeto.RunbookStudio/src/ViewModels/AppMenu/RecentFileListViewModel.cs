/*
 * Exposes the document manager's recent files as groups for the app menu. Files are ordered with
 * pinned first and then by latest opening, and each group is either Pinned or a recency bucket
 * derived from LastOpened. Add, remove, clear and open calls are forwarded to the document manager
 * instead of changing the bound collection.
 */
namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    using System.Collections.ObjectModel;
    using System.Reactive;
    using System.Reactive.Disposables;
    using DynamicData;
    using DynamicData.Binding;
    using EnsureThat;
    using Evmeto.RunbookStudio.Helpers;
    using Evmeto.RunbookStudio.Interfaces;
    using Evmeto.RunbookStudio.Models;
    using Evmeto.RunbookStudio.Services;
    using ReactiveUI;
    using System;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    public sealed class RecentFileListViewModel : ReactiveObject, IRecentFileListViewModel
    {
        private readonly ReadOnlyObservableCollection<RecentFileGroupViewModel> _recentFiles;
        private readonly IDocumentManager _documentManager;

        private readonly IDisposable _cleanup;

        public RecentFileListViewModel(IDocumentManager documentManager, IMessageService messageService)
        {
            _documentManager = EnsureArg.IsNotNull(documentManager, nameof(documentManager));

            // The file sort runs before grouping. Switching to the main thread before GroupOn
            // means the group view models are created and bound on the UI thread. Each group gets
            // this instance so it can call back, and the groups are ordered by their Order.
            // DisposeMany disposes a group view model when its group goes away.
            var recentFilesCleanup = _documentManager.RecentFiles.Connect()
                .Sort(SortExpressionComparer<RecentFileInfo>.Descending(x => x.IsPinned)
                    .ThenByDescending(x => x.LastOpened),
                resetThreshold: 50)
                .ObserveOn(RxApp.MainThreadScheduler)
                .GroupOn(RecentFileGroupSelector)
                .Transform(group => new RecentFileGroupViewModel(this, group, messageService))
                .Sort(SortExpressionComparer<RecentFileGroupViewModel>.Ascending(x => x.Order), resetThreshold: 50)
                .Bind(out _recentFiles)
                .DisposeMany()
                .Subscribe();

            // Dispose releases the subscription held here.
            _cleanup = new CompositeDisposable(recentFilesCleanup);
        }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<RecentFileGroupViewModel> RecentFiles => _recentFiles;

        /// <inheritdoc />
        public void AddOrUpdate(RecentFileInfo item)
        {
            _documentManager.AddOrUpdate(item);
        }

        /// <inheritdoc />
        public void Remove(RecentFileInfo item)
        {
            _documentManager.Remove(item);
        }

        /// <inheritdoc />
        public void ClearUnpinnedDocuments()
        {
            _documentManager.ClearUnpinnedDocuments();
        }

        /// <inheritdoc />
        public async Task OpenRunbookAsync(string filePath)
        {
            await _documentManager.OpenRunbookAsync(filePath);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _cleanup.Dispose();
        }

        /// <summary>
        /// A pinned file goes to Pinned whatever its date. Any other file is bucketed by
        /// GetRecentlyUsedStatus on LastOpened.
        /// </summary>
        private RecentlyUsedStatus RecentFileGroupSelector(RecentFileInfo item)
        {
            return !item.IsPinned ? item.LastOpened.GetRecentlyUsedStatus() : RecentlyUsedStatus.Pinned;
        }
    }
}
