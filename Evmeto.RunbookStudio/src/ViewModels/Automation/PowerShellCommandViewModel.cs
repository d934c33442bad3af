/*
 * Represents one command of a PowerShell module in the resource tree. It can add the command to
 * the discovery service's favorites, or turn it into a runbook activity placed in the active
 * runbook document. Whether the activity is a SmartActivity or a plain CommandActivity depends on
 * IsDiscoverable.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System;
using System.Reactive;
using System.Windows;
using static EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class PowerShellCommandViewModel : ResourceViewModel, IRunbookActivityFactory
    {
        public PowerShellCommandViewModel(PowerShellModule module,
            string commandName, 
            IDocumentManager documentManager, 
            IDiscoveryService discoveryService,
            IMessageService messageService)
            : base(commandName, messageService)
        {
            EnsureArg.IsNotNull(module, nameof(module));
            Any.IsNotNull(discoveryService, nameof(discoveryService));
            Any.IsNotNull(documentManager, nameof(documentManager));

            ModuleName = module.Name;
            // This is true only when the module has a DiscoveryType whose CommandActivities does
            // not list this command. A null DiscoveryType gives null == false, which is false.
            // Example: if CommandActivities holds "A", then "A" gives false and "B" gives true.
            IsDiscoverable = module.DiscoveryType?.CommandActivities.Contains(commandName) == false;

            AddToFavorites = ReactiveCommand.Create(() => 
            {
                discoveryService.Favorites.Add(ModuleName, commandName);
            });

            AddToRunbook = ReactiveCommand.Create<Point?>(position =>
            {
                // When there is no active document, or it is not a runbook, the command silently
                // does nothing.
                var viewModel = documentManager.ActiveDocument as IRunbookViewModel;
                if (viewModel == null)
                {
                    return;
                }

                var activity = CreateActivity(position);
                viewModel.AddNewActivity(activity);
            });

            AddToRunbook.ThrownExceptions.Subscribe(messageService.ShowError);
        }

        public string ModuleName { get; }

        /// <summary>
        /// This has a public setter, so a later change alters the activity type that subsequent
        /// CreateActivity calls produce.
        /// </summary>
        public bool IsDiscoverable { get; set; }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        public ReactiveCommand<Unit, Unit> AddToFavorites { get; }

        public Activity CreateActivity(Point? position = null)
        {
            // Both branches identify the command by module name plus command name; only the
            // activity class differs.
            if (IsDiscoverable)
            {
                return new SmartActivity(new SmartActivityType(ModuleName, Name)) { Position = position };
            }

            return new CommandActivity(new CommandActivityType(ModuleName, Name)) { Position = position };
        }
    }
}
