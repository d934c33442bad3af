/*
 * Lists one module's commands in the tree. The module's Commands are turned into command view
 * models and held in a cache keyed by command name. The cache is filtered to visible items, sorted
 * by name and bound to Children on the UI thread. Path and Version come straight from the module
 * model.
 */
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class PowerShellModuleViewModel : ResourceViewModel
    {
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;
        private readonly PowerShellModule _module;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public PowerShellModuleViewModel(PowerShellModule module,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
            : base(module?.Name, messageService)
        {
            _module = Ensure.Any.IsNotNull(module, nameof(module));
            Ensure.Any.IsNotNull(viewModelFactory);

            // Select is lazy, so the factory runs when the sequence is turned into a change set
            // below.
            var commands = module
                .Commands
                .Select(x => viewModelFactory.CreatePowerShellCommandViewModel(module, x));
                
            // DisposeMany disposes each command view model when it leaves the cache or when the
            // cache is disposed through _cleanUp.
            AllResources = commands.AsObservableChangeSet(x => x.Name)
                .DisposeMany()
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            // AutoRefresh re-runs the filter when an item's IsVisible changes, buffering changes
            // over 250 ms, so search toggles update Children in batches.
            AllResources.Connect()
                .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                .Filter(x => x.IsVisible)
                .Sort(SortExpressionComparer<IResourceViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _visibleResources)
                .Subscribe()
                .DisposeWith(_cleanUp);
        }

        public override System.Collections.Generic.IEnumerable<IResourceViewModel> Children => _visibleResources;

        public string Path => _module.Path;

        public string Version => _module.Version;

        /// <summary>
        /// Disposing _cleanUp ends the binding and disposes the cache along with its command view
        /// models before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
