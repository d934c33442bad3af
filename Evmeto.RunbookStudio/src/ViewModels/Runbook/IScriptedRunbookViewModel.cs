using Infragistics.Documents;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Runbook view model whose content is a script rather than a graphical layout.
    /// </summary>
    public interface IScriptedRunbookViewModel : IRunbookViewModel, Interfaces.IHasTaskScreen
    {
        /// <summary>
        /// Document defining the scripts in the runbook. Can be edited 
        /// in a syntax editor control.
        /// </summary>
        TextDocument Script { get; }
    }
}
