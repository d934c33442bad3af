/*
 * Builds the "SMART MODULES" node of the resource tree from the discovery service's smart modules,
 * turning each into a module view model through the factory. A cache holds every module view
 * model, and a second pipeline exposes only the visible ones, sorted by name, as Children. The
 * node is left out of search, and all subscriptions sit in one disposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using MoreLinq;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class SmartCmdletsViewModel : ResourceViewModel
    {
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public SmartCmdletsViewModel(
            IDiscoveryService discoveryService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory) : base("SMART MODULES", messageService)
        {
            Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            ExcludeFromSearch = true;
            CollapseAll = ReactiveCommand.Create(Collapse);
            // DisposeMany disposes each module view model when it leaves the source or the
            // pipeline ends. The cache must be assigned before the pipeline below connects to it.
            AllResources = discoveryService.Modules.SmartModules.Connect().Transform(viewModelFactory.CreatePowerShellModuleViewModel).DisposeMany().AsObservableCache().DisposeWith(_cleanUp);

            AllResources
                .Connect()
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

        public override void Collapse()
        {
            // Collapses every module, hidden ones included, so they are still collapsed when they
            // become visible again.
            AllResources.Items.ForEach(x => x.IsExpanded = false);
            IsExpanded = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Tears down the pipelines and module view models before the base class disposes.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
