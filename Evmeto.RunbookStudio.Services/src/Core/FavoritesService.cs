using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData;
using EnsureThat;
using Newtonsoft.Json;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Common.Exceptions;
using static Evmeto.RunbookStudio.Common.Extensions.JsonExtensions;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// Provides methods for managing favorite activities.
    /// </summary>
    public sealed class FavoritesService : IFavoritesService, IDisposable
    {
        private const string FavoritesFile = "EvmetoRunbookStudio-Favorites.json";
        private readonly SourceCache<FavoriteActivity, string> _favorites;
        private readonly IFileService _fileService;
        private readonly IModulesService _modules;
        private readonly IDisposable _cleanUp;

        /// <summary>
        /// Initializes a new instance of the <see cref="FavoritesService" /> class.
        /// </summary>
        /// <param name="workingDir">The working dir.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="modules">The modules.</param>
        /// <exception cref="System.ArgumentNullException">workingDir</exception>
        /// <exception cref="ArgumentNullException">
        /// workingDir
        /// or
        /// fileService
        /// or
        /// modules
        /// </exception>
        public FavoritesService(string workingDir, IFileService fileService, IModulesService modules)
        {
            Ensure.String.IsNotNullOrEmpty(workingDir, nameof(workingDir));
            FilePath = Path.Combine(workingDir, FavoritesFile);

            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _modules = Ensure.Any.IsNotNull(modules, nameof(modules));

            // Favorites are keyed by command name only, so the same command name from two modules
            // keeps just one entry.
            _favorites = new SourceCache<FavoriteActivity, string>(x => x.CommandName);

            // DeferUntilLoaded holds back saving until the cache first has data. After that, every
            // change rewrites the whole file.
            var saveFavoritesCleanup = _favorites.Connect()
                                                 .DeferUntilLoaded()
                                                 .Subscribe(_ => SaveFavorites());

            _cleanUp = new CompositeDisposable(saveFavoritesCleanup, _favorites);
        }

        /// <summary>
        /// Connects to changes in the collection.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The change set observable.</returns>
        public IObservable<IChangeSet<FavoriteActivity, string>> Connect(Func<FavoriteActivity, bool> predicate = null)
            => _favorites.Connect(predicate);

        /// <summary>
        /// Lists the favorities.
        /// </summary>
        /// <returns>The collection of favorities.</returns>
        public IEnumerable<FavoriteActivity> ListFavorities() => _favorites.Items;

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string FilePath { get; }

        /// <summary>
        /// Adds the specified favorite activity.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="commandName">Name of the command.</param>
        public void Add(string moduleName, string commandName)
        {
            var favorite = new FavoriteActivity(moduleName, commandName);
            Add(favorite);
        }

        /// <summary>
        /// Adds the specified favorite activity.
        /// </summary>
        /// <param name="favorite">The favorite.</param>
        public void Add(FavoriteActivity favorite)
        {
            // An existing favorite with the same command name is replaced.
            _favorites.AddOrUpdate(favorite);
        }

        /// <summary>
        /// Removes the specified favorite API.
        /// </summary>
        /// <param name="commandName">The command name.</param>
        public void Remove(string commandName)
        {
            // A command name that is not present leaves the cache unchanged.
            _favorites.Remove(commandName);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshAsync()
        {
            // When the file does not exist, the cache keeps its current contents and nothing is
            // written.
            if (!_fileService.FileExists(FilePath))
            {
                return;
            }

            await System.Threading.Tasks.Task.Run(() =>
            {
                var favoritesJson = _fileService.ReadAllText(FilePath);
                // Duplicate command names in the file collapse to the last entry read.
                var favorities = favoritesJson.DeserializeObject<IList<FavoriteActivity>>()
                    .Where(x => _modules.LookupModule(x.ModuleName).HasValue);
                // Clear and add happen in one edit, so subscribers get a single change set and the
                // file is saved once. Favorites whose module is no longer installed are dropped
                // from the cache, so the next save removes them from the file too.
                _favorites.Edit(updater =>
                {
                    updater.Clear();
                    updater.AddOrUpdate(favorities);
                });
            });
        }

        private void SaveFavorites()
        {
            var favoritesJson = _favorites.Items.SerializeObject();
            _fileService.WriteAllText(FilePath, favoritesJson);
        }

        public void Dispose() => _cleanUp.Dispose();
    }
}
