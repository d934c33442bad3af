using System.ComponentModel;
using System.Reactive;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Document view model for editing a runbook, with its logging options and the draft test and
    /// upload commands.
    /// </summary>
    public interface IRunbookViewModel : IDocumentViewModel
    {
        string Description { get; set; }
        /// <summary>
        /// Tells whether this runbook type supports checkpoints, so the designer can show or hide
        /// that option.
        /// </summary>
        bool IsCheckpointSupported { get; }
        bool IsExceptionHandlingSupported { get; }
        bool IsPanning { get; set; }
        LogActivityTrace LogActivityTrace { get; set; }
        bool LogProgress { get; set; }
        bool LogVerbose { get; set; }
        IRunbook Runbook { get; }
        RunbookAsset RunbookAsset { get; set; }
        string RunbookName { get; set; }
        RunbookType RunbookType { get; }

        /// <summary>
        /// Test draft command
        /// </summary>
        ReactiveCommand<Unit, Unit> TestDraft { get; }

        /// <summary>
        /// Upload draft as new version command
        /// </summary>
        ReactiveCommand<Unit, bool> UploadDraft { get; }

        /// <summary>
        /// Runs validation now rather than waiting for a change to trigger it.
        /// </summary>
        void ForceValidation();

        /// <summary>
        /// Add a new activity to the right in the runbook
        /// </summary>
        void AddNewActivity(Activity activity);
    }
}
