/*
 * Contract for managing smart connections: adding, removing, looking up by name or id, refreshing,
 * and importing or exporting password-protected connection files. Two Guid-keyed observable caches
 * expose the active tenant's connections and all connections.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services.Core;

namespace Evmeto.RunbookStudio.Services
{
    public interface IConnectionService : IDisposable
    {
        void AddOrUpdate(SmartConnection smartConnection);

        ConnectionType GetConnectionType(string name);

        SmartConnection GetActiveTenantSmartConnection(string name);

        /// <summary>
        /// The password arrives as a SecureString, and clashes with existing connections are
        /// settled by the DuplicateHandling choice.
        /// </summary>
        void ImportConnections(string filePath, SecureString password, DuplicateHandling duplicateHandling);

        IEnumerable<ConnectionType> ListConnectionTypes();

        Task RefreshAsync();

        void Remove(SmartConnection smartConnection);

        /// <summary>
        /// Takes either a name or an id in one string and reports success through the return value.
        /// </summary>
        bool TryGetActiveTenantSmartConnection(string nameOrId, out SmartConnection result);
        
        IObservableCache<SmartConnection, Guid> TenantConnections { get; }
        
        IObservableCache<SmartConnection, Guid> AllConnections { get; }

        void ExportConnections(string filePath, SecureString password);

        /// <summary>
        /// This overload limits the export to one tenant's connections.
        /// </summary>
        void ExportConnections(Tenant tenant, string filePath, SecureString password);

        /// <summary>
        /// Looks up by name or id within the named tenant rather than the active one.
        /// </summary>
        bool TryGetSmartConnection(string nameOrId, string tenantName, out SmartConnection result);
    }
}
