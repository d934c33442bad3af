/*
 * Contract for the set of open documents and the recent-file list: Documents and RecentFiles are
 * DynamicData observable lists that views can subscribe to, and ActiveDocument tracks the current
 * one. Through IGuardClose it takes part in close checks, and it is disposable. Opening,
 * reloading, saving and closing work on one document or on all of them, and file loading and
 * reloading are asynchronous.
 */
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.Azure.GraphRunbook.Model;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Manages the Documents opened in Runbook Studio, both graphical and scripted runbooks of the
    /// different flavours
    /// </summary>
    public interface IDocumentManager : IGuardClose, IDisposable
    {
        IDocumentViewModel ActiveDocument { get; set; }

        IObservableList<IDocumentViewModel> Documents { get; }

        /// <summary>
        /// Collection of recent files, not limited to open documents
        /// </summary>
        IObservableList<RecentFileInfo> RecentFiles { get; }

        /// <summary>
        /// AddOrUpdate, Remove and ClearUnpinnedDocuments are also declared on
        /// IRecentFileListViewModel.
        /// </summary>
        void AddOrUpdate(RecentFileInfo item);

        void ClearUnpinnedDocuments();
        
        /// <summary>
        /// Create a new runbook of the specified type
        /// </summary>
        void NewRunbook(RunbookType runbookType);

        void Open(IDocumentViewModel document);

        Task OpenRunbookAsync(string filePath);

        Task OpenRunbooksAsync(IEnumerable<string> filePaths);
        
        /// <summary>
        /// Every reload variant takes the same optional force flag, defaulting to false.
        /// </summary>
        Task ReloadAllDocumentsAsync(bool force = false);

        Task ReloadAllTrackedDocumentsAsync(bool force = false);

        Task ReloadDocumentAsync(string filePath, bool force = false);

        void Remove(RecentFileInfo item);

        void Save(IDocumentViewModel document);

        void SaveAs(IDocumentViewModel document);

        void SaveAll();

        void TryClose(IDocumentViewModel document);

        void TryCloseAllDocuments();

        /// <summary>
        /// Two overloads: one takes a runbook model with its file path, the other a runbook view
        /// model.
        /// </summary>
        void UpdateRecentlySaved(IRunbook runbook, string filePath);

        void UpdateRecentlySaved(IRunbookViewModel viewModel);

        void CloseAllDocuments();

        Task Open();

        /// <summary>
        /// Per-type shortcuts, alongside NewRunbook, which takes the runbook type as a value.
        /// </summary>
        void NewGraphPowerShellRunbook();

        void NewGraphPowerShellWorkflowRunbook();

        void NewPowerShellRunbook();

        void NewPowerShellWorkflowRunbook();

        void NewPython2Runbook();

        void CloseAllButThis(IDocumentViewModel document);

        IEnumerable<IDocumentViewModel> GetTrackedDocuments();
    }
}
