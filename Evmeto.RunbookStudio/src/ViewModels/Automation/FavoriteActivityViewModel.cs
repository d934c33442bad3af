/*
 * Represents one favourite command in the favourites tree and turns it into a runbook activity.
 * AddToRunbook adds the activity built by CreateActivity to the active document, at the given
 * point, when that document is a runbook. RemoveFromFavorites deletes the favourite from the
 * discovery service by command name. CreateActivity looks up the favourite's module at call time,
 * so a module that is no longer known surfaces as an exception.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Input;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class FavoriteActivityViewModel : ResourceViewModel, IFavoriteActivityViewModel, IRunbookActivityFactory
    {
        private readonly IDiscoveryService _discoveryService;
        private readonly IDocumentManager _documentManager;

        public FavoriteActivityViewModel(FavoriteActivity favorite,
            IDocumentManager documentManager,
            IDiscoveryService discoveryService,
            IMessageService messageService)
            : base(favorite?.CommandName, messageService)
        {
            EnsureArg.IsNotNull(favorite, nameof(favorite));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));

            ModuleName = favorite.ModuleName;

            AddToRunbook = ReactiveCommand.Create<Point?>(OnAddToRunbook);
            // A favourite whose module is gone throws from CreateActivity; the error is shown.
            AddToRunbook.ThrownExceptions.Subscribe(messageService.ShowError);

            RemoveFromFavorites = ReactiveCommand.Create(() => _discoveryService.Favorites.Remove(favorite.CommandName));
        }

        public string ModuleName { get; }
        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }
        public ICommand RemoveFromFavorites { get; }

        private void OnAddToRunbook(Point? position)
        {
            // Does nothing when no document is active or the active one is not a runbook.
            if (!(_documentManager.ActiveDocument is IRunbookViewModel runbook))
                return;

            var activity = CreateActivity(position);
            runbook.AddNewActivity(activity);
        }

        public Activity CreateActivity(Point? position = null)
        {
            // Throws the module-not-found exception when the lookup finds nothing; when called
            // through AddToRunbook, the error reaches the message service.
            var module = _discoveryService.Modules.LookupModule(ModuleName)
                                          .ValueOrThrow(() => ExceptionFactory.PowerShellModuleNotFoundException(ModuleName));
            
            // Commands of a module with a discovery type yield smart activities, unless the module
            // lists them among its command activities; all others yield plain command activities.
            if (module.DiscoveryType != null && !module.DiscoveryType.CommandActivities.Contains(Name, StringComparer.OrdinalIgnoreCase))
            {
                return new SmartActivity(new SmartActivityType(ModuleName, Name))
                {
                    Position = position,
                };
            }

            // Position stays null when the caller gives no point.
            return new CommandActivity(new CommandActivityType(ModuleName, Name))
            {
                Position = position,
            };
        }
    }
}
