/*
 * Contract for discovering PowerShell modules and commands and for designing and finalizing smart
 * activities. It groups favorites, modules and connections services and keeps an observable list
 * of recent activities.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IDiscoveryService
    {
        IFavoritesService Favorites { get; }
        IModulesService Modules { get; }
        IConnectionService Connections { get; }
        IObservableList<FavoriteActivity> RecentActivities { get; }

        /// <summary>
        /// The changedParameter argument names the parameter whose edit prompted the redesign.
        /// </summary>
        Task<SmartDesign> DesignSmartActivityAsync(SmartActivity activity, string changedParameter);

        /// <summary>
        /// Options default to null, and the result is a CommandActivity.
        /// </summary>
        CommandActivity FinalizeSmartActivity(SmartActivity smartActivity, FinalizeOptions options = null);

        PowerShellCommand GetCommand(string moduleName, string commandName);

        Task<PowerShellCommand> GetCommandAsync(string moduleName, string commandName);

        /// <summary>
        /// Sync, async and Try variants of the command lookup, keyed by module and command name.
        /// </summary>
        bool TryGetCommand(string moduleName, string commandName, out PowerShellCommand result);

        bool TryGetModule(string moduleName, out PowerShellModule result);

        void UpdateRecentlyUsed(Activity activity);

        IEnumerable<string> ListUnsupportedModules(IGraphicalRunbook runbook);
    }
}
