/*
 * The "Tags" folder node in the tree, which mirrors the team service's tag cache as child view
 * models along with a count. The tag change stream is published once and shared by two pipelines.
 * One pipeline builds a view model per tag through the factory, sorts by Name, binds Children on
 * the UI thread and disposes removed children. The other keeps ChildCount equal to the number of
 * tags. Connect is called only after both pipelines have subscribed, so neither one misses the
 * initial set of tags.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using DynamicData;
    using DynamicData.Aggregation;
    using DynamicData.Binding;
    using EnsureThat;
    using Extensions;
    using Factories;
    using Interfaces;
    using Evmeto.RunbookStudio.Models.Team;
    using Evmeto.RunbookStudio.VersionControl;
    using ReactiveUI;

    public sealed class GitTagsViewModel : TreeNodeViewModel
    {
        #region Fields

        private readonly ReadOnlyObservableCollection<ITreeNodeViewModel> _children;
        private readonly ObservableAsPropertyHelper<int> _count;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        #endregion Fields

        #region Constructors

        public GitTagsViewModel(IMessageService messageService, ITeamService teamService, IViewModelFactory viewModelFactory)
            : base("Tags", messageService)
        {
            Ensure.Any.IsNotNull(teamService, nameof(teamService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Publish makes the source's Connect be subscribed once and shared, instead of once
            // per pipeline.
            IConnectableObservable<IChangeSet<GitTag, string>> tags = teamService.Tags.Connect().Publish();

            // DisposeMany disposes each tag view model when its tag is removed or replaced, and
            // disposes all of them when this pipeline is torn down.
            tags
                .Transform(x => (ITreeNodeViewModel)viewModelFactory.CreateGitTagViewModel(x))
                .Sort(SortExpressionComparer<ITreeNodeViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            // The count is pushed into ChildCount on the main thread through
            // ObservableAsPropertyHelper.
            tags
                .ForAggregation()
                .Count()
                .ToProperty(this, x => x.ChildCount, out _count, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // Connect must run after both subscriptions above. Disposing the connection detaches
            // the shared stream from the tag cache.
            tags
                .Connect()
                .DisposeWith(_cleanUp);
        }

        public int ChildCount => _count.Value;

        public override System.Collections.Generic.IEnumerable<ITreeNodeViewModel> Children => _children;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disposing _cleanUp stops all three subscriptions and, through DisposeMany, disposes
            // every child tag view model.
            _cleanUp.Dispose();
        }

        #endregion Constructors
    }
}
