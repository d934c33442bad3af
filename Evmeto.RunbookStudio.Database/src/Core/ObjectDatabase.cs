using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Sqo;

namespace Evmeto.RunbookStudio.Database.Core
{
    /// <summary>
    /// The object database over Siaqodb, kept in a folder. The licence key and the encryption
    /// flag are process-wide and must be set before a database is constructed. Failures of the
    /// store surface as RunbookStudioDatabaseException.
    /// </summary>
    public sealed class ObjectDatabase : IObjectDatabase, IDisposable
    {
        private readonly Siaqodb _database;

        /// <summary>
        /// Opens the database in the folder, creating it when missing.
        /// </summary>
        /// <param name="path">Folder of the database</param>
        /// <param name="maxSizeInBytes">Maximum size of the database</param>
        /// <param name="maxObjectTypes">Maximum number of types it may hold</param>
        public ObjectDatabase(string path, long maxSizeInBytes, int maxObjectTypes)
        {
            Ensure.String.IsNotNullOrWhiteSpace(path, nameof(path));
            _database = Run(() => new Siaqodb(path, maxSizeInBytes, maxObjectTypes));
        }

        /// <summary>
        /// Whether databases opened afterwards are encrypted.
        /// </summary>
        public static bool IsEncrypted
        {
            get => SiaqodbConfigurator.EncryptedDatabase;
            set => SiaqodbConfigurator.EncryptedDatabase = value;
        }

        /// <summary>
        /// Sets the licence key of the database engine for databases opened afterwards.
        /// </summary>
        public static void SetLicenseKey(string licenseKey)
        {
            SiaqodbConfigurator.SetLicense(licenseKey);
        }

        public void StoreObject(object obj)
        {
            Ensure.Any.IsNotNull(obj, nameof(obj));
            Run(() => _database.StoreObject(obj));
        }

        public void RemoveObject(object obj)
        {
            Ensure.Any.IsNotNull(obj, nameof(obj));
            Run(() => _database.Delete(obj));
        }

        public IList<T> FindAll<T>()
        {
            return Run(() => _database.LoadAll<T>());
        }

        public Task<IList<T>> FindAllAsync<T>()
        {
            return Task.Run(() => FindAll<T>());
        }

        public T FindFirstOrDefault<T>(Func<T, bool> predicate = null)
        {
            return Run(() => _database.Query(predicate ?? (_ => true))).FirstOrDefault();
        }

        /// <summary>
        /// Deletes the type T with all its stored objects.
        /// </summary>
        public Task DropType<T>()
        {
            return Task.Run(() => Run(() => _database.DropType(typeof(T))));
        }

        /// <summary>
        /// The stored types, each with the fields it was last stored with.
        /// </summary>
        public Task<IList<DatabaseObjectType>> GetObjectTypes()
        {
            return Task.Run(() => Run<IList<DatabaseObjectType>>(() => _database.GetAllMetaTypes()
                .Select(x => new DatabaseObjectType(x.Name, new Dictionary<string, string>(x.Fields)))
                .ToList()));
        }

        public void Dispose()
        {
            _database.Dispose();
        }

        private static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SiaqodbException e)
            {
                throw new RunbookStudioDatabaseException($"Database error: {e.Message}", e);
            }
        }

        private static void Run(Action action)
        {
            Run(() =>
            {
                action();
                return true;
            });
        }
    }
}
