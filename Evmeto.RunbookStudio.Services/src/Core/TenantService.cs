/*
 * Holds tenants in an in-memory cache keyed by name, mirrors them to an object database and tracks
 * which tenant is active. InitializeAsync fills the cache from the database and picks the active
 * tenant. AddOrUpdate and Delete write to the database before the cache, and wrap any failure in a
 * RunbookStudioException. TenantCount is a reactive count over the cache. Tenants can be exported
 * to and imported from a JSON file through the file service. After an import, the earlier
 * selection is restored through a cache watch held in a serial disposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Services.Core
{
    public sealed class TenantService : ServiceBase, ITenantService, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds at most one pending selection watch; assigning a new one disposes the previous
        /// one.
        /// </summary>
        private readonly SerialDisposable _tenantSelector = new SerialDisposable();
        private readonly ObservableAsPropertyHelper<int> _tenantCount;
        private readonly SourceCache<Tenant, string> _cache;
        private readonly IObjectDatabase _database;
        private readonly IDisposable _cleanup;
        private readonly IFileService _fileService;
        private Tenant _activeTenant;

        public TenantService(IFileService fileSerice, IMessageService messageService, IObjectDatabase database)
            : base(messageService)
        {
            _fileService = Ensure.Any.IsNotNull(fileSerice, nameof(fileSerice));
            _database = Ensure.Any.IsNotNull(database, nameof(database));

            // Keys on Name, so adding a tenant whose name is already cached replaces that entry.
            _cache = new SourceCache<Tenant, string>(x => x.Name);
            // Recomputes the count on every cache change and raises change notification for
            // TenantCount.
            _tenantCount = _cache.Connect()
                                 .ForAggregation()
                                 .Count()
                                 .ToProperty(this, x => x.TenantCount);

            // A single dispose releases the cache, the count helper and any pending selection
            // watch.
            _cleanup = new CompositeDisposable(_cache, _tenantCount, _tenantSelector);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanup?.Dispose();
            base.Dispose(disposing);
        }

        public Tenant ActiveTenant
        {
            get => _activeTenant;
            set => this.RaiseAndSetIfChanged(ref _activeTenant, value);
        }

        public void AddOrUpdate(Tenant tenant)
        {
            try
            {
                EnsureArg.IsNotNull(tenant, nameof(tenant));

                Logger.Info($"Storing tenant {tenant}.");
                // The database is written first, so if StoreObject throws, the cache is left
                // unchanged.
                _database.StoreObject(tenant);
                _cache.AddOrUpdate(tenant);

                // Makes the tenant active when it is the only cached one. Adding A to an empty
                // cache gives count 1, so A becomes active; re-saving that sole tenant sets it
                // again.
                if (_cache.Items.Count() == 1)
                {
                    ActiveTenant = tenant;
                }
            }
            catch (Exception e)
            {
                // Only the cause's message is carried over, including the one raised for a null
                // argument.
                throw new RunbookStudioException($"Failed to save tenant information. {e.Message}");
            }
        }

        public int TenantCount => _tenantCount.Value;

        public IObservable<IChangeSet<Tenant, string>> Connect(Func<Tenant, bool> predicate = null)
        {
            return _cache.Connect(predicate);
        }

        public void Delete(Tenant tenant)
        {
            try
            {
                EnsureArg.IsNotNull(tenant, nameof(tenant));

                Logger.Info($"Deleting tenant {tenant}.");
                _database.RemoveObject(tenant);
                // The cache removes by the name key, while the active tenant is matched by OID
                // rather than by reference.
                _cache.Remove(tenant);
                if (ActiveTenant?.OID == tenant.OID)
                {
                    ActiveTenant = null;
                }
            }
            catch (Exception e)
            {
                throw new RunbookStudioException($"Failed to delete tenant {tenant}. {e.Message}");
            }
        }

        public IEnumerable<Tenant> FindByDirectoryId(Guid id)
        {
            // Where is deferred, so the scan of the cache runs only when the result is enumerated.
            return _cache.Items.Where(x => x.DirectoryId == id);
        }

        public Tenant FindByName(string name)
        {
            EnsureArg.IsNotNullOrEmpty(name, nameof(name));
            // Returns null when no tenant has that name.
            return _cache.Lookup(name).ValueOrDefault();
        }

        public bool TryFindByName(string name, out Tenant result)
        {
            EnsureArg.IsNotNullOrEmpty(name, nameof(name));
            var optional = _cache.Lookup(name);
            result = optional.ValueOrDefault();
            return optional.HasValue;
        }

        public async Task InitializeAsync(string tenantName)
        {
            var tenants = await _database.FindAllAsync<Tenant>();
            _cache.AddOrUpdate(tenants);

            // With no name given, or a name that is not found, the first cached tenant is chosen,
            // or null if the database held none.
            if (tenantName.IsNullOrEmpty())
            {
                ActiveTenant = _cache.Items.FirstOrDefault();
            }
            else
            {
                ActiveTenant = _cache.Lookup(tenantName)
                                     .ValueOr(() => _cache.Items.FirstOrDefault());
            }
        }

        public void SaveToFile(string filePath)
        {
            Ensure.Any.IsNotNull(filePath, nameof(filePath));

            var settings = new JsonSerializerSettings { Formatting = Formatting.Indented };
            // Writes every cached tenant as an indented JSON array.
            var tenantsJson = _cache.Items.SerializeObject(settings);
            _fileService.WriteAllText(filePath, tenantsJson);
        }

        public void LoadFromFile(string filePath, bool overwrite)
        {
            Ensure.Any.IsNotNull(filePath, nameof(filePath));

            var tenantsJson = _fileService.ReadAllText(filePath);
            // The selection is captured before the import, because AddOrUpdate can replace the
            // cached instance.
            var selectedTenant = ActiveTenant;
            foreach (Tenant tenant in tenantsJson.DeserializeObject<List<Tenant>>())
            {
                var existingTenant = FindByName(tenant.Name);
                if (existingTenant != null)
                {
                    // With overwrite, the incoming tenant takes the existing OID; without it,
                    // tenants whose names already exist are skipped.
                    if (overwrite)
                    {
                        tenant.OID = existingTenant.OID;
                    }
                    else
                    {
                        continue;
                    }
                }

                // A failure here throws and ends the import, and tenants stored earlier in the
                // loop stay stored.
                AddOrUpdate(tenant);
            }

            if (selectedTenant != null)
            {
                // Re-selects by name so that ActiveTenant refers to the instance now held in the
                // cache.
                SelectWhenLoaded(selectedTenant.Name);
            }
        }

        private string GetUniqueName(string name)
        {
            var index = 0;
            var result = name;
            // Tries numbered suffixes starting at 1: if Prod and Prod (1) exist, the result is
            // Prod (2).
            while (FindByName(result) != null)
            {
                index++;
                result = $"{name} ({index})";
            }

            return result;
        }

        private void SelectWhenLoaded(string name)
        {
            // Sets ActiveTenant from the first change the cache reports for this name, then stops
            // listening.
            var nestedDisposable = _cache.Watch(name)
                                         .Take(1)
                                         .Subscribe(x => { ActiveTenant = x.Current; });
            _tenantSelector.Disposable = nestedDisposable;
        }
    }
}
