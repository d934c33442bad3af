/*
 * Toolbox group that lists four resource categories and filters them with a text search. The
 * constructor builds the resource view models and keeps them in a cache keyed by Name that
 * disposes them along with it. It binds the visible ones to VisibleResources on the main thread. A
 * change to the search text or to any of the three match options triggers Search after 500 ms of
 * quiet. Search either shows all resources again or asks each resource to search with the combined
 * options. AddActivityToRunbook places an activity into a graphical runbook, activating that
 * runbook first if needed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public sealed class ToolboxViewModel : GroupViewModel, IToolboxViewModel
    {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly IDocumentManager _documentManager;
        private readonly ReadOnlyObservableCollection<IResourceViewModel> _visibleResources;
        private object _activeItem;
        private bool _matchCase;
        private bool _matchWholeWord;
        private string _searchText;
        private bool _useRegularExpressions;

        public ToolboxViewModel(IDocumentManager documentManager, IDiscoveryService discoveryService,
            IMessageService messageService, IViewModelFactory viewModelFactory) : base(messageService)
        {
            _documentManager = EnsureArg.IsNotNull(documentManager, nameof(documentManager));
            EnsureArg.IsNotNull(discoveryService, nameof(discoveryService));
            EnsureThat.Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            DisplayName = "Toolbox";
            Icon = Glyphs.ToolboxLarge;
            // Clearing goes through SearchText, so it also reaches Search through the throttled
            // watcher below.
            ClearSearchText = ReactiveCommand.Create(() => { SearchText = string.Empty; });

            // Order is assigned 0 to 3 in declaration order.
            var all = new IResourceViewModel[]
            {
                new FavoriteActivitiesViewModel(discoveryService, messageService, viewModelFactory) { Order = 0 },
                new WorkflowResourcesViewModel(this, messageService) { Order = 1 },
                new SmartCmdletsViewModel(discoveryService, messageService, viewModelFactory) { Order = 2 },
                new PowerShellViewModel(discoveryService, messageService, viewModelFactory) { Order = 3 }
            };

            AllResources = all
                .AsObservableChangeSet(x => x.Name)
                .DisposeMany()
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            // AutoRefresh batches IsVisible changes over 250 ms before refiltering, so many
            // resources changing visibility together update the bound list in one pass.
            AllResources
                .Connect()
                .AutoRefresh(x => x.IsVisible, TimeSpan.FromMilliseconds(250))
                .Filter(x => x.IsVisible)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _visibleResources)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // WhenAnyValue emits at once with the initial values; Skip(2) drops that emission and
            // the next one. Throttle then waits for 500 ms without changes before searching, so
            // typing a word quickly triggers one search.
            this
                .WhenAnyValue(x => x.SearchText, x => x.MatchCase, x => x.MatchWholeWord, x => x.UseRegularExpressions)
                .Skip(2)
                .Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .Subscribe(_ => Search());
        }

        public object ActiveItem
        {
            get => _activeItem;
            set => this.RaiseAndSetIfChanged(ref _activeItem, value);
        }

        public IObservableCache<IResourceViewModel, string> AllResources { get; }
        public ReactiveCommand<Unit, Unit> ClearSearchText { get; }

        public bool MatchCase
        {
            get => _matchCase;
            set => this.RaiseAndSetIfChanged(ref _matchCase, value);
        }

        public bool MatchWholeWord
        {
            get => _matchWholeWord;
            set => this.RaiseAndSetIfChanged(ref _matchWholeWord, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }

        public bool UseRegularExpressions
        {
            get => _useRegularExpressions;
            set => this.RaiseAndSetIfChanged(ref _useRegularExpressions, value);
        }

        public ReadOnlyObservableCollection<IResourceViewModel> VisibleResources => _visibleResources;

        public void AddActivityToRunbook(Activity activity, IGraphicalRunbookViewModel runbook = null)
        {
            // Falls back to the active document only when it is a graphical runbook; otherwise
            // runbook stays null and the call does nothing.
            runbook = runbook ?? _documentManager.ActiveDocument as IGraphicalRunbookViewModel;
            if (runbook == null)
            {
                return;
            }

            // A runbook passed in explicitly may not be the active document, so it is activated
            // before the activity is added.
            if (_documentManager.ActiveDocument != runbook)
            {
                runbook.Activate();
            }

            runbook.AddNewActivity(activity);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the resource cache, which disposes each resource through DisposeMany, and
            // the visible-resources binding, before the base cleanup runs.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        private TextSearchOptions GetTextSearchOptions()
        {
            // Builds a flag set from the three toggles; with MatchCase and UseRegularExpressions
            // on, the result is MatchCase | UseRegularExpressions.
            var options = TextSearchOptions.None;
            if (MatchCase)
            {
                options |= TextSearchOptions.MatchCase;
            }

            if (MatchWholeWord)
            {
                options |= TextSearchOptions.WholeWord;
            }

            if (UseRegularExpressions)
            {
                options |= TextSearchOptions.UseRegularExpressions;
            }

            return options;
        }

        private void Search()
        {
            // When IsNullOrEmpty holds for the text, every resource is made visible again and no
            // resource search runs.
            if (SearchText.IsNullOrEmpty())
            {
                AllResources.Items.MakeAllVisible();
                return;
            }

            var options = GetTextSearchOptions();
            foreach (var resource in AllResources.Items)
            {
                // Each resource receives the same text and options and handles the match itself.
                resource.Search(SearchText, options);
            }
        }
    }
}
