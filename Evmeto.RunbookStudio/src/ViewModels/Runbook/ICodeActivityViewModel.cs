/*
 * A loopable activity with a settable script block and output type name, plus a get-only
 * PowerShell workflow flag.
 */
namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface ICodeActivityViewModel : ILoopableActivityViewModel
    {
        string ScriptBlock { get; set; }
        bool IsPowerShellWorkflow { get;}
        string OutputTypeName { get; set; }
    }
}
