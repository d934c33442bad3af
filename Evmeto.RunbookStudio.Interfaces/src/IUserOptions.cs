/*
 * Combines Azure, database, runbook and team settings with theme and layout preferences, and Save
 * to persist them.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    public interface IUserOptions : IAzureUserOptions, IDatabaseUserOptions, IRunbookUserOptions,
        ITeamSettings
    {
        string ActiveTheme { get; set; }
        double PropertiesPanelWidth { get; set; }
        double ResourcesPanelWidth { get; set; }
        string ShellPlacement { get; set; }
        string TestRunnerPlacement { get; set; }
        void Save();
    }
}
