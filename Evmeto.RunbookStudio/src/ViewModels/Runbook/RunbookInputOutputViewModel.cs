/*
 * Presents a runbook's input parameters and output types as two sorted, read-only collections for
 * the UI, each built by mapping the runbook's own source lists through the view-model factory.
 * Each source list is published once, so its bound collection and its non-empty flag share one
 * upstream subscription, and nothing flows until both are connected at the end of the constructor.
 * Setting either selection property to a non-null value clears the other. Parameters are added
 * through a dialog and output types directly on the runbook. Disposal tears down both connections
 * and both flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class RunbookInputOutputViewModel : GroupViewModel
    {
        private readonly IDisposable _cleanUp;
        private readonly ReadOnlyObservableCollection<IRunbookParameterViewModel> _inputParameters;
        private readonly ReadOnlyObservableCollection<IRunbookOutputTypeViewModel> _outputTypes;
        private readonly ObservableAsPropertyHelper<bool> _hasOutputTypes;
        private readonly ObservableAsPropertyHelper<bool> _hasInputs;
        private readonly IDialogService _dialogService;
        private IRunbookParameterViewModel _selectedParameter;
        private RunbookOutputTypeViewModel _selectedOutput;

        public RunbookInputOutputViewModel(
            IGraphicalRunbookViewModel runbook,
            IDialogService dialogService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory) : base(messageService, "Input and Output")
        {
            Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Icon = Helpers.Glyphs.InputOutputImage;

            AddInputParameter = ReactiveCommand.Create(OnAddInputParameter);
            AddOutputType = ReactiveCommand.Create(OnAddOutputType);

            // Publish shares one upstream subscription between the bound list below and the count
            // at the HasInputs flag; without it each would subscribe to the source on its own.
            var inputPublisher = runbook.Parameters
                                        .Connect()
                                        .Publish();

            // Required parameters come first and are then ordered by name, so a required "Z"
            // precedes an optional "A". Changes are marshalled to the UI thread before Bind
            // because the bound collection is shown in the view. When one changeset holds more
            // than 25 changes, Bind resets the collection instead of applying the changes one by
            // one. DisposeMany disposes each created view model once it leaves the list.
            inputPublisher
               .Transform(parameter => viewModelFactory.CreateRunbookParameterViewModel(runbook, parameter))
               .Sort(SortExpressionComparer<IRunbookParameterViewModel>
                           .Descending(x => x.IsRequired)
                           .ThenByAscending(x => x.Name))
               .ObserveOn(RxApp.MainThreadScheduler)
               .Bind(out _inputParameters, 25)
               .DisposeMany()
               .Subscribe();

            var outputPublisher = runbook.OutputTypes.Connect().Publish();

            outputPublisher
                .Transform(outputType => viewModelFactory.CreateRunbookOutputTypeViewModel(runbook, outputType))
                .Sort(SortExpressionComparer<IRunbookOutputTypeViewModel>
                            .Ascending(x => x.TypeName))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _outputTypes, 25)
                .DisposeMany()
                .Subscribe();

            // The live item count is reduced to a flag, so zero gives false and any other count
            // gives true.
            _hasOutputTypes = outputPublisher.ForAggregation()
                                                    .Count()
                                                    .Select(x => x != 0)
                                                    .ToProperty(this, x => x.HasOutputTypes);

            _hasInputs = inputPublisher.ForAggregation()
                                             .Count()
                                             .Select(x => x != 0)
                                             .ToProperty(this, x => x.HasInputs);

            // The null filter stops a loop: clearing the other selection sets it to null, which
            // does not trigger the opposite subscription again.
            this.WhenAnyValue(x => x.SelectedOutput)
                .Where(x => x != null)
                .Subscribe(x => { SelectedParameter = null; });

            this.WhenAnyValue(x => x.SelectedParameter)
                .Where(x => x != null)
                .Subscribe(x => { SelectedOutput = null; });

            // The publishers are connected only after every subscriber above is attached, so none
            // of them misses the items already in the source lists.
            _cleanUp = new System.Reactive.Disposables.CompositeDisposable(
                inputPublisher.Connect(),
                outputPublisher.Connect(),
                _hasOutputTypes,
                _hasInputs);
        }

        public IGraphicalRunbookViewModel Runbook { get; }

        public ReactiveCommand<Unit, Unit> AddInputParameter { get; }

        public ReactiveCommand<Unit, Unit> AddOutputType { get; }

        public bool HasInputs
        {
            get { return _hasInputs.Value; }
        }

        public bool HasOutputTypes
        {
            get { return _hasOutputTypes.Value; }
        }

        public ReadOnlyObservableCollection<IRunbookParameterViewModel> InputParameters => _inputParameters;

        public ReadOnlyObservableCollection<IRunbookOutputTypeViewModel> OutputTypes => _outputTypes;

        public RunbookOutputTypeViewModel SelectedOutput
        {
            get { return _selectedOutput; }
            set { this.RaiseAndSetIfChanged(ref _selectedOutput, value); }
        }

        public IRunbookParameterViewModel SelectedParameter
        {
            get { return _selectedParameter; }
            set { this.RaiseAndSetIfChanged(ref _selectedParameter, value); }
        }


        /// <summary>
        /// Removes every output type with a null or empty name and all but the first of each group
        /// that shares a name. For example, names "A", "", "A", "" remove both blanks and the
        /// second "A". The second blank is both empty and a duplicate, and Distinct keeps it from
        /// being removed twice. ToList forces the lazy grouping over OutputTypes before any removal
        /// starts.
        /// </summary>
        public void CleanupEmptyOrDuplicateOutputTypes()
        {
            var emptyTypes = OutputTypes.Where(x => string.IsNullOrEmpty(x.TypeName)).ToList();

            var duplicateTypes = OutputTypes.GroupBy(x => x.TypeName)
                                            .Where(group => group.Count() > 1)
                                            .SelectMany(x => x.Skip(1));

            /* Clean up any blank or duplicate TypeNames across all OutputTypes */
            var listToRemove = emptyTypes.Concat(duplicateTypes).Distinct().ToList();

            foreach (var outputType in listToRemove)
            {
                outputType.Remove();
            }
        }

        private void OnAddInputParameter()
        {
            _dialogService.ShowAddOrUpdateRunbookParameterDialog(Runbook, null);
        }

        private void OnAddOutputType()
        {
            // A new output starts with the type name "System.String" and is added straight to the
            // runbook without a dialog.
            var output = new RunbookOutput((string)null) { TypeName = "System.String" };
            Runbook.AddOrUpdate(output);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();

            base.Dispose(disposing);
        }
    }
}
