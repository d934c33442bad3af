/*
 * The two runbook kinds recognised here: GraphPowerShell and GraphPowerShellWorkflow.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    public enum RunbookType
    {
        GraphPowerShell,
        GraphPowerShellWorkflow
    }
}
