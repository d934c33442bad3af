/*
 * Contract for the known PowerShell modules, split into two string-keyed observable caches:
 * SmartModules and DumbModules. It also offers listing, lookup and refresh, plus lookups for
 * connection types and discovery info.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IModulesService : IDisposable
    {
        IObservableCache<PowerShellModule, string> SmartModules { get; }
        IObservableCache<PowerShellModule, string> DumbModules { get; }

        ConnectionType GetSmartConnectionType(string name);
        IEnumerable<DiscoveryInfo> ListDiscoveryInfo();
        /// <summary>
        /// A null predicate, the default, applies no filter argument.
        /// </summary>
        IEnumerable<PowerShellModule> ListModules(Func<PowerShellModule, bool> predicate = null);
        IEnumerable<ConnectionType> ListSmartConnectionTypes();
        /// <summary>
        /// Returns a DynamicData Optional instead of null when no module matches.
        /// </summary>
        Optional<PowerShellModule> LookupModule(string name);
        Task RefreshAsync();
        /// <summary>
        /// Try methods report success through the return value and hand back the connection type
        /// through the out parameter.
        /// </summary>
        bool TryGetAzureConnectionType(string moduleName, out ConnectionType result);
        bool TryGetSmartConnectionType(string name, out ConnectionType result);
    }
}
