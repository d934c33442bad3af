/*
 * Builds the filtered, sorted list of an activity's parameters and keeps the group's title
 * current. The parent's non-cascading parameters become parameter view models held in a cache. One
 * published change stream from that cache feeds two consumers: the visible list, bound on the UI
 * thread, and a recount that rewrites the title and the count of unconfigured optional parameters.
 * The filter is rebuilt when the search text or the optional toggle changes, or when a batch of
 * IsConfigured changes arrives. Commands expand, collapse or clear parameters, and clearing first
 * asks a yes/no question.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ParameterListViewModel : GroupViewModel
    {
        /// <summary>
        /// Holds the cache, the pipelines and the published connection so Dispose can release them
        /// together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly IParameterizedActivityViewModel _parent;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly ReadOnlyObservableCollection<IParameterViewModel> _visibleParameters;
        private int _optionalParametersCount;
        private string _searchText;
        private IParameterViewModel _selectedParameter;
        private bool _showOptionalParameters;

        public ParameterListViewModel(IParameterizedActivityViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base(messageService, "Parameters")
        {
            _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            Icon = Glyphs.ParametersLarge;

            // Only parameters whose IsCascading is false enter the cache, and each one gets a view
            // model from the factory. DisposeMany disposes a view model when its parameter leaves
            // the cache or when the cache itself is disposed.
            Parameters = parent.Parameters.Connect(p => !p.IsCascading)
                                          .Transform(CreateParameterViewModel)
                                          .DisposeMany()
                                          .AsObservableCache()
                                          .DisposeWith(_cleanUp);

            // Publish shares one subscription to the cache among the pipelines below. Nothing
            // flows until Connect is called at the end of the constructor, so every pipeline is
            // wired before the initial items arrive.
            var paramsList = Parameters.Connect().Publish();

            // Groups IsConfigured changes into 500 ms windows on the UI scheduler, so a burst of
            // edits rebuilds the filter at most once per window instead of once per change.
            var optionalChanges = paramsList.AutoRefresh(x => x.IsConfigured)
                                            .Batch(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                                            .Select(_ => Unit.Default);

            // CombineLatest produces a filter only after both sources have emitted, so the first
            // filter waits for the first batch from optionalChanges. After that, a change on
            // either side builds a fresh predicate through BuildFilter.
            var filterSource = this.WhenAnyValue(x => x.SearchText, x => x.ShowOptionalParameters,
                                                 (x, y) => Unit.Default)
                                    .CombineLatest(optionalChanges, (x, y) => BuildFilter());

            // Required parameters come first, then parameters are ordered by DisplayName
            // ascending; for example, a required "Path" comes before an optional "Alpha". If a
            // change set holds more than 100 changes, the sorted list is reset instead of being
            // updated item by item.
            paramsList.Filter(filterSource)
                      .Sort(SortExpressionComparer<IParameterViewModel>.Descending(x => x.IsRequired)
                                                                       .ThenByAscending(x => x.DisplayName),
                            resetThreshold: 100)
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Bind(out _visibleParameters)
                      .Subscribe()
                      .DisposeWith(_cleanUp);

            // Recounts on every cache change and on every IsConfigured change, without batching,
            // so the title follows edits immediately.
            paramsList.AutoRefresh(x => x.IsConfigured)
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Subscribe(_ => ParametersChanged())
                      .DisposeWith(_cleanUp);

            CollapseAll = ReactiveCommand.Create(OnCollapseAll);
            ExpandAll = ReactiveCommand.Create(OnExpandAll);
            ClearAllParameters = ReactiveCommand.Create(OnClearAllParameters);
            ClearAllOptionalParameters = ReactiveCommand.Create(OnClearAllOptionalParameters);
            ClearSearchText = ReactiveCommand.Create(() => { SearchText = string.Empty; });

            // Starts the shared stream; disposing the returned connection stops every pipeline fed
            // from paramsList.
            paramsList.Connect().DisposeWith(_cleanUp);
        }

        public ReactiveCommand<Unit, Unit> ClearAllOptionalParameters { get; }
        public ReactiveCommand<Unit, Unit> ClearAllParameters { get; }
        public ReactiveCommand<Unit, Unit> ClearSearchText { get; }
        public ReactiveCommand<Unit, Unit> CollapseAll { get; }
        public ReactiveCommand<Unit, Unit> ExpandAll { get; }

        /// <summary>
        /// Number of optional parameters that the parent reports as not configured; only
        /// ParametersChanged sets it.
        /// </summary>
        public int OptionalParametersCount
        {
            get => _optionalParametersCount;
            private set => this.RaiseAndSetIfChanged(ref _optionalParametersCount, value);
        }

        public IObservableCache<IParameterViewModel, string> Parameters { get; }

        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }

        public IParameterViewModel SelectedParameter
        {
            get => _selectedParameter;
            set => this.RaiseAndSetIfChanged(ref _selectedParameter, value);
        }

        public bool ShowOptionalParameters
        {
            get => _showOptionalParameters;
            set => this.RaiseAndSetIfChanged(ref _showOptionalParameters, value);
        }

        public ReadOnlyObservableCollection<IParameterViewModel> VisibleParameters => _visibleParameters;

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Non-empty search text overrides the optional toggle and matches a case-insensitive
        /// substring of DisplayName. For example, "path" shows an optional "FilePath" even while
        /// optional parameters are hidden. Without search text, a parameter shows if it is
        /// required, if the parent reports it as configured, or if ShowOptionalParameters is true.
        /// The lambdas read SearchText and ShowOptionalParameters when they run, not when they are
        /// built.
        /// </summary>
        private Func<IParameterViewModel, bool> BuildFilter()
        {
            if (SearchText.IsNotNullOrEmpty())
            {
                return x => x.DisplayName.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
            }

            return x => x.IsRequired || _parent.IsConfigured(x.Id) || ShowOptionalParameters;
        }

        /// <summary>
        /// Each new view model starts with the expansion state the parent reports for its
        /// parameter.
        /// </summary>
        private IParameterViewModel CreateParameterViewModel(Parameter parameter)
        {
            var result = _viewModelFactory.CreateParameterViewModel(_parent, parameter);
            result.IsExpanded = _parent.IsExpanded(parameter);
            return result;
        }

        private void OnClearAllOptionalParameters()
        {
            // Any answer other than No goes ahead with clearing.
            if (ShowYesOrNo("Are you sure you want to clear all optional parameters?") == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            // Only optional parameters are cleared; required ones keep their values.
            foreach (var current in Parameters.Items.Where(x => !x.IsRequired))
            {
                current.Clear();
            }
        }

        private void OnClearAllParameters()
        {
            if (ShowYesOrNo("Are you sure you want to clear parameters?") == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            foreach (var current in Parameters.Items)
            {
                current.Clear();
            }
        }

        private void OnCollapseAll()
        {
            foreach (var current in Parameters.Items)
            {
                current.IsExpanded = false;
            }
        }

        private void OnExpandAll()
        {
            foreach (var current in Parameters.Items)
            {
                current.IsExpanded = true;
            }
        }

        /// <summary>
        /// Configured state comes from the parent by Id, not from the view model. With no required
        /// parameters the title is plain "Parameters". With 3 required and 2 of them configured,
        /// the title is "Parameters (2 of 3 configured)".
        /// </summary>
        private void ParametersChanged()
        {
            if (Parameters is null)
            {
                return;
            }

            var required = Parameters.Items.Count(x => x.IsRequired);
            if (required == 0)
            {
                DisplayName = "Parameters";
            }
            else
            {
                var configured = Parameters.Items.Count(x => x.IsRequired && _parent.IsConfigured(x.Id));
                DisplayName = $"Parameters ({configured} of {required} configured)";
            }

            OptionalParametersCount = Parameters.Items.Count(x => !x.IsRequired && !_parent.IsConfigured(x.Id));
        }
    }
}
