using System;
using System.ComponentModel;
using System.Reactive;
using System.Windows.Media;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// A runbook element such as an activity on the designer surface, tracking edits, validation
    /// state and its own task screen; owners must dispose it when it leaves the runbook.
    /// </summary>
    public interface IRunbookElementViewModel : IChangeTracking, IHasValidationResult, IHasTaskScreen, IDisposable, IReactiveObject
    {
        string Description { get; set; }
        string Id { get; }

        bool IsEnabled { get; set; }
        bool IsExceptionHandlingSupported { get; }
        bool IsLoaded { get; set; }
        bool IsValid { get; }
        string Label { get; set; }
        RunbookElement Model { get; }
        ReactiveCommand<Unit, Unit> Remove { get; }
        IGraphicalRunbookViewModel Runbook { get; }
        Color? StrokeColor { get; set; }

        /// <summary>
        /// Refresh command just notifies that the element is being refreshed
        /// </summary>
        ReactiveCommand<Unit, Unit> Refresh { get; }

        IRunbookStudioScreen CreateTaskScreen();

        /// <summary>
        /// Mark the activity as changed, used to trigger validation
        /// </summary>
        void MarkChanged(bool isChanged = true);

        /// <summary>
        /// Refreshes any cached values that the activity holds from the data model
        /// </summary>
        System.Threading.Tasks.Task<Unit> DoRefresh();

        /// <summary>
        /// Called after an activity is renamed so this element can update any references it holds
        /// to the old name.
        /// </summary>
        void ActivityNameChanged(string oldName, string newName);

        /// <summary>
        /// Called after a runbook parameter is renamed so references to the old name can be
        /// updated.
        /// </summary>
        void RunbookParameterNameChanged(string oldName, string newName);
    }
}
