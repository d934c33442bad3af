/*
 * Keeps smart connections in an in-memory cache keyed by Id and mirrors every add and removal to
 * an object database. It exposes two views of that cache: all connections, and those whose tenant
 * name matches the active tenant. RefreshAsync reloads the cache from the database after filling
 * in missing tenant names. Import decrypts a file through the serializer and maps each connection
 * to a tenant by name or directory ID. It then applies the chosen duplicate rule and stores the
 * connection with a fresh Id and timestamps. When tenants are removed, connections whose tenant
 * name no longer resolves are deleted from both stores.
 */
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.Services.Core;

public sealed class ConnectionService : IConnectionService
{
    /// <summary>
    /// Keyed by connection Id and the single source for both exposed views, so they change only
    /// through edits made here.
    /// </summary>
    private readonly ISourceCache<SmartConnection, Guid> _cache;
    /// <summary>
    /// Holds the cache, the tenant-removal subscription, the publish connection and both views, so
    /// Dispose releases them together.
    /// </summary>
    private readonly IDisposable _cleanUp;
    private readonly IObjectDatabase _database;
    private readonly IFileService _fileService;
    private readonly IModulesService _modules;
    private readonly ITenantService _tenantService;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public ConnectionService(IObjectDatabase database, IFileService fileService, IModulesService modules, ITenantService tenantService)
    {
        _database = Ensure.Any.IsNotNull(database, nameof(database));
        _modules = Ensure.Any.IsNotNull(modules, nameof(modules));
        _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        _tenantService = Ensure.Any.IsNotNull(tenantService, nameof(tenantService));

        _cache = new SourceCache<SmartConnection, Guid>(x => x.Id);

        // Each change of ActiveTenant emits a new predicate, so TenantConnections re-filters
        // whenever the active tenant switches. A null tenant matches only connections whose
        // TenantName is also null.
        IObservable<Func<SmartConnection, bool>> filter = tenantService.WhenAnyValue(x => x.ActiveTenant).Select(GetTenantConnectionFilter);
        // Publish shares one subscription to the cache between both views. Nothing flows until
        // shared.Connect() is called in the disposable list below, after both views are built.
        var shared = _cache.Connect().Publish();

        AllConnections = shared.AsObservableCache(true);
        TenantConnections = shared.Filter(filter).AsObservableCache(true);

        // Only removals from the tenant list start the cleanup; added or updated tenants are
        // ignored.
        var tenantRemoved = _tenantService.Connect().WhereReasonsAre(ChangeReason.Remove).Subscribe(_ => OnTenantsRemoved());
        _cleanUp = new CompositeDisposable(_cache, tenantRemoved, shared.Connect(), TenantConnections, AllConnections);
    }

    private void OnTenantsRemoved()
    {
        // Edit batches every removal into one changeset for subscribers.
        _cache.Edit(updater =>
        {
            // Grouping by tenant name means each name is looked up once, and a group is left alone
            // when its tenant still exists.
            foreach (IGrouping<string, SmartConnection> connectionsPerTenant in AllConnections.Items.GroupBy(x => x.TenantName))
            {
                if (_tenantService.TryFindByName(connectionsPerTenant.Key, out _))
                {
                    continue;
                }

                foreach (SmartConnection connection in connectionsPerTenant)
                {
                    _database.RemoveObject(connection);
                    updater.Remove(connectionsPerTenant);
                }
            }
        });
    }

    public void AddOrUpdate(SmartConnection connection)
    {
        EnsureThat.EnsureArg.IsNotNull(connection, nameof(connection));

        // The connection is stored before it is cached, so if StoreObject throws, the cache is not
        // changed.
        _database.StoreObject(connection);
        _cache.AddOrUpdate(connection);
    }

    public IObservableCache<SmartConnection, Guid> AllConnections { get; }

    public void ExportConnections(Tenant tenant, string filePath, SecureString password)
    {
        Ensure.Any.IsNotNull(tenant, nameof(tenant));
        Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));
        Ensure.Any.IsNotNull(password, nameof(password));

        try
        {
            // Tenant names are matched exactly by ordinal comparison, so the match is
            // case-sensitive.
            IEnumerable<SmartConnection> filtered = _cache.Items.Where(c => string.CompareOrdinal(tenant.Name, c.TenantName) == 0);
            ExportConnections(filtered, filePath, password);
        }
        catch (Exception ex)
        {
            // Any failure is rewrapped, keeping only the message text of the caught exception.
            throw new RunbookStudioException($"Failed to export smart connections. {ex.Message}");
        }
    }

    public void ExportConnections(string filePath, SecureString password)
    {
        Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));
        Ensure.Any.IsNotNull(password, nameof(password));

        try
        {
            ExportConnections(_cache.Items, filePath, password);
        }
        catch (Exception ex)
        {
            throw new RunbookStudioException($"Failed to export smart connections. {ex.Message}");
        }
    }

    public SmartConnection GetActiveTenantSmartConnection(string nameOrId)
    {
        // Returns null rather than throwing when no connection matches.
        return TryGetActiveTenantSmartConnection(nameOrId, out SmartConnection result) ? result : null;
    }

    public ConnectionType GetConnectionType(string name)
    {
        return _modules.GetSmartConnectionType(name);
    }

    public void ImportConnections(string filePath, SecureString password, DuplicateHandling duplicateHandling)
    {
        // Materialized once, because TenantName and other fields are changed on these objects
        // during the loop.
        var connections = LoadConnectionsFromFile(filePath, password).ToList();

        // Holds the names of connections imported without a matched tenant. It is shared across
        // all groups, so "Sql" from two unknown tenants is imported only once.
        HashSet<string> tenantlessConnections = new HashSet<string>();
        // Group the connections by tenant name (which is the final state that will
        // be written to the database).
        foreach (IGrouping<string, SmartConnection> connectionsPerTenant in connections.GroupBy(x => x.TenantName))
        {
            // Groups with an empty name, or a name no existing tenant has, fall to the else
            // branch.
            if (!string.IsNullOrEmpty(connectionsPerTenant.Key) && _tenantService.TryFindByName(connectionsPerTenant.Key, out _))
            {
                // If the tenant name is defined and exists, use that
                foreach (SmartConnection connection in connectionsPerTenant)
                {
                    ImportConnection(connection, duplicateHandling);
                }
            }
            else
            {
                // Otherwise check if we can match the tenant ID
                foreach (SmartConnection connection in connectionsPerTenant)
                {
                    if (connection.TenantId != null)
                    {
                        // The first tenant with that directory ID wins. For example, a connection
                        // named for tenant "Old" whose TenantId matches tenant "Prod" is imported
                        // under "Prod".
                        IEnumerable<Tenant> matchedTenants = _tenantService.FindByDirectoryId(connection.TenantId.Value);
                        Tenant matchedTenant = matchedTenants.FirstOrDefault();
                        if (matchedTenant != null)
                        {
                            connection.TenantName = matchedTenant.Name;
                            ImportConnection(connection, duplicateHandling);
                            continue;
                        }
                    }

                    // If we can't match the tenant, import the connection without a tenant name
                    // We need to avoid adding duplicate connections without a tenant name, so
                    // track connections without a tenant name that we have added
                    if (!tenantlessConnections.Contains(connection.Name))
                    {
                        tenantlessConnections.Add(connection.Name);
                        // An unmatched connection goes to the active tenant, or gets a null tenant
                        // name if no tenant is active.
                        connection.TenantName = _tenantService.ActiveTenant?.Name;
                        ImportConnection(connection, duplicateHandling);
                    }
                }
            }
        }
    }

    public IEnumerable<ConnectionType> ListConnectionTypes()
    {
        return _modules.ListSmartConnectionTypes();
    }

    public async Task RefreshAsync()
    {
        // With no tenants, both the database and the cache are left as they are.
        if (_tenantService.TenantCount > 0)
        {
            IList<SmartConnection> connections = await _database.FindAllAsync<SmartConnection>();

            // Fills in tenant names for stored connections that lack one: first by directory ID,
            // then the active tenant, else an empty string. Each changed connection is persisted.
            foreach (SmartConnection connection in connections.Where(x => string.IsNullOrEmpty(x.TenantName)))
            {
                Tenant tenant = null;
                if (connection.TenantId != null)
                {
                    tenant = _tenantService.FindByDirectoryId(connection.TenantId.Value).FirstOrDefault();
                }

                connection.TenantName = (tenant ?? _tenantService?.ActiveTenant)?.Name ?? string.Empty;
                _database.StoreObject(connection);
            }

            // Clearing and refilling inside one Edit replaces the cache contents, including
            // dropping entries no longer in the database, and subscribers see a single changeset.
            _cache.Edit(updater =>
            {
                updater.Clear();
                updater.AddOrUpdate(connections);
            });
        }
    }

    public void Remove(SmartConnection connection)
    {
        EnsureThat.EnsureArg.IsNotNull(connection, nameof(connection));

        _cache.Remove(connection);
        _database.RemoveObject(connection);
    }

    public IObservableCache<SmartConnection, Guid> TenantConnections { get; }

    /// <summary>
    /// Try to find a connection from the current <see cref="ITenantService.ActiveTenant">tenant</see> with a given name or ID
    /// </summary>
    /// <param name="nameOrId">The connection name or ID</param>
    /// <param name="result">The connection, if found; otherwise null</param>
    /// <returns>True, if the connection was found; otherwise false</returns>
    public bool TryGetActiveTenantSmartConnection(string nameOrId, out SmartConnection result)
    {
        EnsureThat.EnsureArg.IsNotNullOrEmpty(nameOrId, nameof(nameOrId));

        // A GUID matches a connection in any tenant. If no Id matches, the same text is still
        // tried as a name within the active tenant.
        if (Guid.TryParse(nameOrId, out Guid id))
        {
            result = _cache.Items.FirstOrDefault(x => id == x.Id);
            if (result != null)
            {
                return true;
            }
        }

        // With no active tenant, tenantName is null, and only connections whose TenantName is null
        // can match by name.
        string tenantName = _tenantService.ActiveTenant?.Name;
        result = _cache.Items.FirstOrDefault(c => nameOrId.EqualsOrdinal(c.Name) && (string.CompareOrdinal(tenantName, c.TenantName) == 0));
        return result != null;
    }

    public void Dispose()
    {
        _cleanUp?.Dispose();
    }

    /// <summary>
    /// Try to find a connection from a given tenant with a given name or ID
    /// </summary>
    /// <param name="nameOrId">The connection name or ID</param>
    /// <param name="tenantName">The name of the tenant of the connection</param>
    /// <param name="result">The connection, if found; otherwise null</param>
    /// <returns>True, if the connection was found; otherwise false</returns>
    public bool TryGetSmartConnection(string nameOrId, string tenantName, out SmartConnection result)
    {
        Ensure.String.IsNotNullOrEmpty(nameOrId, nameof(nameOrId));
        // An empty tenant name is allowed and matches connections whose TenantName is empty.
        Ensure.String.IsNotNull(tenantName, nameof(tenantName));

        if (Guid.TryParse(nameOrId, out Guid id))
        {
            result = _cache.Items.FirstOrDefault(x => id == x.Id);
            if (result != null)
            {
                return true;
            }
        }

        // The tenant name must match exactly by ordinal comparison, as in the filter used for
        // TenantConnections.
        result = _cache.Items.FirstOrDefault(c => nameOrId.EqualsOrdinal(c.Name) && (string.CompareOrdinal(tenantName, c.TenantName) == 0));
        return result != null;
    }

    private bool CheckForModule(string moduleName)
    {
        // The import is rejected with a warning, not an exception, when the connection type names
        // no known module.
        if (_modules.LookupModule(moduleName).HasValue)
        {
            return true;
        }

        string msg = $"Cannot import the connection {moduleName} because the module {moduleName} does not exist.";
        Logger.Warn(msg);
        return false;
    }

    private void ExportConnections(IEnumerable<SmartConnection> connections, string filePath, SecureString password)
    {
        // A new serializer is created per call, using the file service to write the file protected
        // by the given password.
        var serializer = new SmartConnectionSerializer(_fileService);

        var export = new SmartConnectionExport();
        export.Connections.AddRange(connections);

        serializer.Export(filePath, password, export);
    }

    private static Func<SmartConnection, bool> GetTenantConnectionFilter(Tenant tenant)
    {
        // The tenant is captured per emission, so each predicate compares against the name at the
        // time the tenant changed.
        return c => string.CompareOrdinal(tenant?.Name, c.TenantName) == 0;
    }

    private string GetUniqueName(string connectionName, string tenantName)
    {
        // Starting at 0, increment the number in parenthesis until we find a name that isn't
        // already taken.

        int i = 0;
        // A name such as "Conn (2)" is split into "Conn", with numbering resumed so that "Conn
        // (3)" is tried after it.
        Match match = Regex.Match(connectionName, @"(.*?)\s\((\d+)\)$", RegexOptions.CultureInvariant);
        if (match.Success && match.Groups.Count == 3)
        {
            connectionName = match.Groups[1].Value;
            // For example, "Conn (2)" gives the base "Conn" and i = 2. If "Conn" is taken, the
            // next try is "Conn (3)".
            i = int.Parse(match.Groups[2].Value);
        }

        // The bare base name is tried first, so importing "Conn (2)" when "Conn" is free yields
        // "Conn" with no suffix.
        string newName = connectionName;
        // Collisions are checked only within the given tenant, using the same lookup that also
        // treats a GUID-shaped name as an Id.
        while (TryGetSmartConnection(newName, tenantName, out _))
        {
            i++;
            newName = $"{connectionName} ({i})";
        }

        return newName;
    }

    private bool ImportConnection(SmartConnection connection, DuplicateHandling duplicateHandling)
    {
        if (!CheckForModule(connection.ConnectionType))
        {
            return false;
        }

        // If we find an existing connection, handle it according
        // to the user's selected duplicate handling rule
        if (TryGetSmartConnection(connection.Name, connection.TenantName, out SmartConnection existing))
        {
            // Overwrite deletes the existing connection from both cache and database before the
            // new one is added. NewName renames the incoming connection. Skip stops the import.
            // Any other value falls through and adds a second connection with the same name.
            switch (duplicateHandling)
            {
                case DuplicateHandling.Overwrite:
                    Remove(existing);
                    break;
                case DuplicateHandling.NewName:
                    connection.Name = GetUniqueName(connection.Name, connection.TenantName);
                    break;
                case DuplicateHandling.Skip:
                    return false;
            }
        }

        // Refresh the timestamps and database metadata
        DateTimeOffset now = DateTimeOffset.UtcNow;
        connection.CreationTime = now;
        connection.LastModifiedTime = now;
        // A fresh Id means the imported copy never replaces a cache entry by key, even when the
        // file carries the Id of an existing connection.
        connection.Id = Guid.NewGuid();
        connection.OID = 0;

        // Goes through the public AddOrUpdate, so the connection is persisted before it enters the
        // cache. The returned flag is not used by ImportConnections.
        AddOrUpdate(connection);
        return true;
    }

    private IEnumerable<SmartConnection> LoadConnectionsFromFile(string filePath, SecureString password)
    {
        var serializer = new SmartConnectionSerializer(_fileService);
        SmartConnectionExport export = serializer.Import(filePath, password);
        // A null result from the serializer becomes an empty sequence, so importing such a file
        // adds nothing.
        return export != null ? export.Connections : Array.Empty<SmartConnection>();
    }
}
