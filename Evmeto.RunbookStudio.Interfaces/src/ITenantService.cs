/*
 * Tenant store keyed by string that publishes DynamicData change sets, with lookups by name or
 * directory id, file save and load, and async initialization.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DynamicData;
    using Models;

    public interface ITenantService : IDisposable
    {
        Tenant ActiveTenant { get; set; }
        int TenantCount { get; }
        void AddOrUpdate(Tenant tenant);
        /// <summary>
        /// The optional predicate narrows which tenants appear in the change sets.
        /// </summary>
        IObservable<IChangeSet<Tenant, string>> Connect(Func<Tenant, bool> predicate = null);
        void Delete(Tenant tenant);
        /// <summary>
        /// Returns a sequence, so several tenants can share one directory id.
        /// </summary>
        IEnumerable<Tenant> FindByDirectoryId(Guid id);
        Tenant FindByName(string name);
        Task InitializeAsync(string tenantName);
        void SaveToFile(string filePath);
        void LoadFromFile(string filePath, bool overwrite);

        bool TryFindByName(string name, out Tenant result);
    }
}
