/*
 * Root "REMOTES" node listing every configured git remote. One published change stream from
 * teamService.Remotes feeds two pipelines: a count exposed as ChildCount, and a name-sorted list
 * of remote view models bound as Children. The stream is connected only after both pipelines
 * subscribe. AddRemote opens the remote dialog with no existing remote. Every subscription is
 * owned by _cleanUp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class GitRemotesViewModel : TreeNodeViewModel
    {
        [NotNull] private readonly ReadOnlyObservableCollection<ITreeNodeViewModel> _children;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        [NotNull] private readonly ObservableAsPropertyHelper<int> _count;

        public GitRemotesViewModel(
            [NotNull] IDialogService dialogService,
            [NotNull] IMessageService messageService,
            [NotNull] ITeamService teamService,
            [NotNull] IViewModelFactory viewModelFactory)
            : base("REMOTES", messageService)
        {
            Ensure.Any.IsNotNull(teamService, nameof(teamService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Passes null where GitRemoteViewModel.Update passes an existing remote.
            AddRemote = ReactiveCommand.Create(() => dialogService.ShowAddOrUpdateRemoteDialog(null));

            // Publish shares one subscription to the source between the count and the child list.
            // Nothing flows until Connect is called below.
            var remotes = teamService.Remotes.Connect().Publish();

            // The count follows adds and removes, and ChildCount is raised on the main thread.
            _count = remotes
                .ForAggregation()
                .Count()
                .ToProperty(this, x => x.ChildCount, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // The factory output is cast to ITreeNodeViewModel so that the name comparer and the
            // bound collection share one element type.
            remotes
                .Transform(viewModelFactory.CreateGitRemoteViewModel)
                .Cast(x => (ITreeNodeViewModel)x)
                .Sort(SortExpressionComparer<ITreeNodeViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Connecting only after both pipelines have subscribed means neither misses the
            // initial remotes. The connection is disposed along with the rest.
            remotes.Connect().DisposeWith(_cleanUp);
        }

        public override IEnumerable<ITreeNodeViewModel> Children => _children;
        
        public ReactiveCommand<Unit, bool?> AddRemote { get; }
        public int ChildCount => _count.Value;


        /// <summary>
        /// Disposing _cleanUp ends both pipelines and disposes the child view models through
        /// DisposeMany.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }
    }
}
