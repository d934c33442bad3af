using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Database
{
    /// <summary>
    /// The embedded object database in which the program keeps its objects between starts. Each
    /// member throws RunbookStudioDatabaseException when the database fails.
    /// </summary>
    public interface IObjectDatabase
    {
        /// <summary>
        /// Inserts the object, or updates it when it was stored or loaded before.
        /// </summary>
        void StoreObject(object obj);

        /// <summary>
        /// Deletes the stored object; throws RunbookStudioDatabaseException when it is not stored.
        /// </summary>
        void RemoveObject(object obj);

        /// <summary>
        /// Loads every stored object of type T, including those of types derived from T.
        /// </summary>
        IList<T> FindAll<T>();

        /// <summary>
        /// Loads every stored object of type T in the background.
        /// </summary>
        Task<IList<T>> FindAllAsync<T>();

        /// <summary>
        /// The first stored object of type T that meets the predicate (any, when null), or default.
        /// </summary>
        T FindFirstOrDefault<T>(Func<T, bool> predicate = null);
    }
}
