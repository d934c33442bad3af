/*
 * Forms the "RUNBOOK CONTROL" root of the toolbox, holding two fixed workflow items, Junction and
 * Code. Each creates its own activity type on demand. They are cached by name, filtered by
 * visibility, sorted and bound to Children on the UI thread, with the same 250 ms refresh as the
 * module lists. The root itself is excluded from search.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class WorkflowResourcesViewModel : ResourceViewModel
    {
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public WorkflowResourcesViewModel(IToolboxViewModel parent, IMessageService messageService)
            : base("RUNBOOK CONTROL", messageService)
        {
            EnsureArg.IsNotNull(parent, nameof(parent));

            ExcludeFromSearch = true;

            // Each item receives a factory lambda rather than an activity, so every use creates a
            // new JunctionActivity or WorkflowScriptActivity.
            var workflowAssets = new ObservableCollection<IResourceViewModel>
            {
                new WorkflowAssetViewModel("Junction", parent, () => new JunctionActivity(), messageService),
                new WorkflowAssetViewModel("Code", parent, ()=> new WorkflowScriptActivity(), messageService)
            };

            // The source collection is local to the constructor, so the cache keeps exactly these
            // two items; after sorting by name, Code appears before Junction.
            AllResources = workflowAssets
                .ToObservableChangeSet(x => x.Name)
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

        /// <summary>
        /// Disposes both items through DisposeMany, and ends the binding, before base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
