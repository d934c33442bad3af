/*
 * Forms the "MODULES" root of the resource tree. It follows discoveryService.Modules.DumbModules
 * live, with one module view model per module, and binds the visible ones, sorted by name, to
 * Children on the UI thread. CollapseAll collapses every module and then the root itself. The root
 * is excluded from search.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using MoreLinq;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class PowerShellViewModel : ResourceViewModel
    {
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public PowerShellViewModel(IDiscoveryService discoveryService, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base("MODULES", messageService)
        {
            Any.IsNotNull(discoveryService, nameof(discoveryService));
            Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            CollapseAll = ReactiveCommand.Create(Collapse);
            // Search filtering is skipped for this node itself; only its children take part.
            ExcludeFromSearch = true;

            // Transform creates a module view model for each module added to the source.
            // DisposeMany disposes it when that module is removed, so commands below it are
            // cleaned up too.
            AllResources = discoveryService.Modules.DumbModules
                .Connect()
                .Transform(viewModelFactory.CreatePowerShellModuleViewModel)
                .DisposeMany()
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            AllResources.Connect()
                .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                .Filter(x => x.IsVisible)
                .Sort(SortExpressionComparer<IResourceViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _visibleResources)
                .Subscribe()
                .DisposeWith(_cleanUp);
        }

        public override IEnumerable<IResourceViewModel> Children => _visibleResources;

        public ReactiveCommand<Unit, Unit> CollapseAll { get; }

        /// <summary>
        /// This walks AllResources rather than Children, so modules hidden by the visibility filter
        /// are collapsed as well.
        /// </summary>
        public override void Collapse()
        {
            AllResources.Items.ForEach(x => x.IsExpanded = false);
            IsExpanded = false;
        }

        /// <summary>
        /// Releases the cache subscription to the discovered modules, then the base resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
