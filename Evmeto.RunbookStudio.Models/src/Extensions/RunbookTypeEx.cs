namespace Evmeto.RunbookStudio.Models.Extensions
{
    /// <summary>
    /// Extensions for <see cref="RunbookType"/>. Graph and Script are the service's older names
    /// for graphical and textual PowerShell workflows.
    /// </summary>
    public static class RunbookTypeEx
    {
        /// <summary>
        /// Checks if runbooks of the type are edited on the graphical canvas.
        /// </summary>
        public static bool IsGraphical(this RunbookType value)
        {
            return value == RunbookType.Graph
                || value == RunbookType.GraphPowerShell
                || value == RunbookType.GraphPowerShellWorkflow;
        }

        /// <summary>
        /// Checks if runbooks of the type are edited as script text; Unknown is neither graphical
        /// nor scripted.
        /// </summary>
        public static bool IsScripted(this RunbookType value)
        {
            return value != RunbookType.Unknown && !value.IsGraphical();
        }

        /// <summary>
        /// Checks if runbooks of the type run as PowerShell workflows, with checkpoints.
        /// </summary>
        public static bool SupportsWorkflow(this RunbookType value)
        {
            return value == RunbookType.Graph
                || value == RunbookType.Script
                || value == RunbookType.GraphPowerShellWorkflow
                || value == RunbookType.PowerShellWorkflow;
        }

        /// <summary>
        /// Gets the extension a runbook of the type is saved with.
        /// </summary>
        public static string GetDefaultExtension(this RunbookType value)
        {
            if (value.IsGraphical())
            {
                return ".graphrunbook";
            }

            return IsPython(value) ? ".py" : ".ps1";
        }

        /// <summary>
        /// Gets the file dialog filter for runbooks of the type.
        /// </summary>
        public static string GetRunbookFileFilter(this RunbookType value)
        {
            if (value.IsGraphical())
            {
                return "Azure Runbook Files (*.GraphRunbook)|*.GraphRunbook";
            }

            return IsPython(value) ? "Python Files (*.py)|*.py" : "PowerShell Files (*.ps1)|*.ps1";
        }

        private static bool IsPython(RunbookType value) => value == RunbookType.Python2 || value == RunbookType.Python3;
    }
}
