/*
 * Tree node listing git stashes, with a command to create one. A published stash stream feeds both
 * ChildCount and a list of stash view models sorted by CanonicalName. A separate subscription
 * counts working-tree changes whose status is not Unaltered, and a count above zero sets
 * HasChanges. AddStash enables itself from its own copy of that change count, and it refuses to
 * run while any open document has unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class GitStashesViewModel : TreeNodeViewModel
    {
        private readonly ReadOnlyObservableCollection<ITreeNodeViewModel> _children;
        private readonly ITeamService _teamService;
        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;
        private readonly ObservableAsPropertyHelper<int> _count;
        private readonly ObservableAsPropertyHelper<bool> _hasChanges;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public GitStashesViewModel(
            IDialogService dialogService,
            IDocumentManager documentManager,
            IMessageService messageService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
            : base("Stashes", messageService)
        {
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Publish lets the count and the child list share one stash subscription. Both
            // pipelines are attached before the Connect call at the end of the constructor.
            var stashes = teamService.Stashes.Connect().Publish();

            _count = stashes
                .ForAggregation()
                .Count()
                .ToProperty(this, x => x.ChildCount, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // Sorting happens before the cast because the comparer is typed on
            // IGitObjectViewModel, which exposes CanonicalName.
            stashes
                .Transform(viewModelFactory.CreateGitStashViewModel)
                .Sort(SortExpressionComparer<IGitObjectViewModel>.Ascending(x => x.CanonicalName))
                .Cast(x => (ITreeNodeViewModel)x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Only files with a status other than Unaltered are counted. For example, a count of 0
            // gives false and a count of 2 gives true.
            _hasChanges = teamService.Changes.Connect(x => x.Status != GitFileStatus.Unaltered)
                .ForAggregation()
                .Count()
                .Select(x => x > 0)
                .ToProperty(this, x => x.HasChanges, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // This reads the service fields, so it has to run after they are assigned above.
            AddStash = CreateStashCommand();

            stashes.Connect().DisposeWith(_cleanUp);
        }
        
        public ReactiveCommand<Unit, Unit> AddStash { get; }

        public bool HasChanges => _hasChanges.Value;

        public override IEnumerable<ITreeNodeViewModel> Children => _children;

        public int ChildCount => _count.Value;

        /// <summary>
        /// Here _cleanUp is disposed before the base class, which ends the pipelines and child view
        /// models first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// canAdd repeats the HasChanges filter and count, observed on the main thread, and acts as
        /// the command's can-execute signal. When it runs, the command first checks every open
        /// document. A single document with IsChanged set shows an info message and returns before
        /// the dialog opens. Otherwise the stash dialog opens, and a returned stash is reported by
        /// its canonical name.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateStashCommand()
        {
            var canAdd = _teamService.Changes
                .Connect(x => x.Status != GitFileStatus.Unaltered)
                .ForAggregation()
                .Count()
                .Select(x => x > 0)
                .ObserveOn(RxApp.MainThreadScheduler);

            return ReactiveCommand.Create(() =>
                    {
                        var unsavedRunbooks = _documentManager.Documents.Items.Any(x => x.IsChanged);
                        if (unsavedRunbooks)
                        {
                            ShowInfo($"You must save your runbooks before creating a stash.");
                            return;
                        }

                        var stash = _dialogService.ShowAddStashDialog();
                        if (stash.HasValue)
                        {
                            ShowStatusMessage($"Created stash {stash.Value.CanonicalName}");
                        }

                    }, canAdd)
                .DisposeWith(_cleanUp);
        }
    }
}
