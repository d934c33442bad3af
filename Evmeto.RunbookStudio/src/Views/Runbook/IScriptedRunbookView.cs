/*
 * A contract for a runbook script view that exposes only a SelectAll operation.
 */
namespace Evmeto.RunbookStudio.Views.Runbook
{
    public interface IScriptedRunbookView
    {
        void SelectAll();
    }
}
