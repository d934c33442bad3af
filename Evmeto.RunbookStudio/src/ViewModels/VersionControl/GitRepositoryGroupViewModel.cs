namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Common.Helpers;
    using Common.Extensions;
    using DynamicData;
    using EnsureThat;
    using Factories;
    using Helpers;
    using JetBrains.Annotations;
    using Models.Team;
    using ReactiveUI;

    /// <summary>
    ///     View model for repositories that have been recently used on the same user's computer.
    /// </summary>
    [UsedImplicitly]
    public sealed class GitRepositoryGroupViewModel : ReactiveObject, IGitRepositoryGroupViewModel
    {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<IGitRepositoryViewModel> _repositories;

        /// <summary>Initializes a new instance of the <see cref="GitRepositoryGroupViewModel" /> class.</summary>
        /// <param name="group">The group.</param>
        /// <param name="viewModelFactory">The view model factory.</param>
        public GitRepositoryGroupViewModel(DynamicData.IGroup<GitRepository, string, RecentlyUsedStatus> group,
                                           IViewModelFactory viewModelFactory)
        {
            Ensure.Any.IsNotNull(group, nameof(group));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Position holds the enum's numeric value, so groups can be ordered the same way the
            // statuses are declared.
            Name     = group.Key.GetDescription();
            Position = (int) group.Key;

            // Repositories are sorted with the most recently opened first. The view models are
            // bound on the UI thread, and DisposeMany disposes each one when it leaves the group
            // or when this group is disposed.
            group.Cache.Connect()
                 .Sort(DynamicData.Binding.SortExpressionComparer<GitRepository>.Descending(x => x.LastOpened))
                 .RemoveKey()
                 .Transform(viewModelFactory.CreateGitRepositoryViewModel)
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Bind(out _repositories)
                 .DisposeMany()
                 .Subscribe()
                 .DisposeWith(_cleanUp);
        }

        /// <summary>Gets the name.</summary>
        /// <value>The name.</value>
        public string Name { get; }

        /// <summary>Gets the position.</summary>
        /// <value>The position.</value>
        public int Position { get; }

        /// <summary>Gets the repositories.</summary>
        /// <value>The repositories.</value>
        public ReadOnlyObservableCollection<IGitRepositoryViewModel> Repositories => _repositories;

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() => _cleanUp.Dispose();
    }
}
