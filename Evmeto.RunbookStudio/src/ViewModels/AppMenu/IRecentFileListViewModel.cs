/*
 * Disposable recent-file operations that mirror IDocumentManager: add or update, remove, clear
 * unpinned entries, and open a runbook asynchronously.
 */
using System;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface IRecentFileListViewModel : IDisposable
    {
        void AddOrUpdate(RecentFileInfo item);

        void Remove(RecentFileInfo item);

        void ClearUnpinnedDocuments();

        Task OpenRunbookAsync(string filePath);
    }
}
