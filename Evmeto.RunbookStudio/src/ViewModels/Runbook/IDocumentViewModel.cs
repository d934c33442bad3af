/*
 * Declares the contract shared by open documents. It has lifecycle interfaces for activation,
 * deactivation, guarded close and close, a display name, validation and change tracking.
 * Parameterless ReactiveUI commands cover clipboard, file, selection, pan and zoom actions. A
 * settable DocumentManager sits on each document. The file also declares IGraphicalRunbookView,
 * which gives a drop position, activity sizes, the window rectangle and scale-to-fit.
 */
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;

using System.ComponentModel;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    #region Document view model interfaces


    public interface IDocumentViewModel : IActivate, IDeactivate, IGuardClose, IClose, IHaveDisplayName, IHasValidationResult, IChangeTracking, IDisposable
    {
        ReactiveCommand<Unit, Unit> Close { get;}
        ReactiveCommand<Unit, Unit> CloseAll { get; }
        ReactiveCommand<Unit, Unit> CloseAllButThis { get; }
        ReactiveCommand<Unit, Unit> Copy { get; }
        ReactiveCommand<Unit, Unit> CopyFilePathToClipboard { get; }
        ReactiveCommand<Unit, Unit> Cut { get; }
        ReactiveCommand<Unit, Unit> Delete { get; }
        IDocumentManager DocumentManager { get; set; }
        ReactiveCommand<Unit, Unit> EnablePanMode { get; }
        ReactiveCommand<Unit, Unit> EnableSelectMode { get; }
        string FilePath { get; set; }
        ReactiveCommand<Unit, Unit> OpenFolderLocation { get; }
        ReactiveCommand<Unit, Unit> Paste { get; }
        /// <summary>
        /// Save and SaveAs produce bool rather than Unit, so each execution hands its subscribers a
        /// result value.
        /// </summary>
        ReactiveCommand<Unit, bool> Save { get; }
        ReactiveCommand<Unit, bool> SaveAs { get; }
        ReactiveCommand<Unit, Unit> ScaleToFit { get; }
        ReactiveCommand<Unit, Unit> SelectAll { get; }


        ReactiveCommand<Unit, Unit> Zoom100 { get; }

        ReactiveCommand<Unit, Unit> ZoomIn { get; }

        /// <summary>
        /// ZoomLevel is a settable double beside the ZoomIn, ZoomOut and Zoom100 commands.
        /// </summary>
        double ZoomLevel { get; set; }

        ReactiveCommand<Unit, Unit> ZoomOut { get; }

        /// <summary>
        /// isChanged defaults to true, so a bare call passes true and false must be given
        /// explicitly. IChangeTracking adds IsChanged and AcceptChanges.
        /// </summary>
        void MarkChanged(bool isChanged = true);
        Task ReloadAsync();
    }

    public interface IGraphicalRunbookView
    {
        Point GetDropPosition();

        /// <summary>
        /// Same signature as IGraphicalRunbookViewModel.GetSize.
        /// </summary>
        Size GetSize(IActivityViewModel activityViewModel);

        void ScaleToFit();

        Rect WindowRect { get; }
    }

    #endregion
}
