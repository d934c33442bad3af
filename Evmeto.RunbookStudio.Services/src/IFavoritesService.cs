/*
 * Contract for favorite activities, exposed as a string-keyed change stream and refreshed
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IFavoritesService : IDisposable
    {
        /// <summary>
        /// A null predicate, the default, applies no filter argument.
        /// </summary>
        IObservable<IChangeSet<FavoriteActivity, string>> Connect(Func<FavoriteActivity, bool> predicate = null);

        IEnumerable<FavoriteActivity> ListFavorities();

        void Add(string moduleName, string commandName);

        /// <summary>
        /// Removal takes only the command name, though Add also takes a module name.
        /// </summary>
        void Remove(string commandName);

        Task RefreshAsync();
    }
}
