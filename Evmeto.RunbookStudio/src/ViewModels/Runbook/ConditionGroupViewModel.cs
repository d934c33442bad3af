/*
 * Edits one group of a condition tree, keeping a DynamicData source list, the group model's
 * Conditions list and a bound collection of child view models in step. Adds and removals write to
 * both the model and the source list, and the source list's published change stream builds child
 * view models, updates ConditionCount and renumbers children. Each child's Remove command is only
 * a signal: this group performs the removal and drops itself from its parent once empty. Only the
 * root group validates; nested groups pass validation up through Group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ConditionGroupViewModel : ConditionViewModel, IConditionGroupViewModel
    {
        /// <summary>
        /// A group at this depth gets AddGroup disabled, so with the root at depth 1 nesting stops
        /// at five levels.
        /// </summary>
        private const int MaxDepth = 5;
        private readonly IDisposable _cleanUp;
        private readonly IValidator<IConditionViewModel> _validator;
        private ObservableAsPropertyHelper<int> _conditionCount;
        private ReadOnlyObservableCollection<IConditionViewModel> _conditions;
        private LogicalOperator _logicalOperator;
        private readonly SourceList<IGraphicalCondition> _source = new SourceList<IGraphicalCondition>();

        /// <summary>
        /// Root constructor: depth 1, no containing group, and the only place a validator is
        /// stored.
        /// </summary>
        public ConditionGroupViewModel(GraphicalConditionGroup condition,
                                       IValidator<IConditionViewModel> validator,
                                       IGraphicalConditionViewModelFactory viewModelFactory) : base(condition)
        {
            _validator = Ensure.Any.IsNotNull(validator, nameof(validator));

            Depth = 1;
            LogicalOperator = condition.LogicalOperator;
            AddCondition = ReactiveCommand.Create(OnAddCondition);
            AddGroup = ReactiveCommand.Create(OnAddGroup);
            _cleanUp = Initialize(viewModelFactory);
        }

        public ConditionGroupViewModel(IConditionGroupViewModel containingGroup,
                                       GraphicalConditionGroup condition,
                                       IGraphicalConditionViewModelFactory viewModelFactory) : base(containingGroup,
                                                                                                    condition)
        {
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            _validator = null;
            LogicalOperator = condition.LogicalOperator;
            Depth = containingGroup.Depth + 1;

            AddCondition = ReactiveCommand.Create(OnAddCondition);
            // The can-execute value is fixed once, since Depth never changes: a depth-5 group can
            // add conditions but not subgroups.
            AddGroup = ReactiveCommand.Create(OnAddGroup, Observable.Return(Depth != MaxDepth));
            _cleanUp = Initialize(viewModelFactory);
        }

        /// <inheritdoc />
        public ReactiveCommand<Unit, Unit> AddCondition { get; }

        /// <inheritdoc />
        public ReactiveCommand<Unit, Unit> AddGroup { get; }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<IConditionViewModel> Conditions => _conditions;

        /// <inheritdoc />
        public LogicalOperator LogicalOperator
        {
            get => _logicalOperator;
            set => this.RaiseAndSetIfChanged(ref _logicalOperator, value);
        }

        public GraphicalConditionGroup Model => base.Model as GraphicalConditionGroup;

        public int Depth { get; }

        /// <inheritdoc />
        public int ConditionCount => _conditionCount.Value;

        /// <inheritdoc />
        public void RemoveCondition(IGraphicalCondition condition)
        {
            Ensure.Any.IsNotNull(condition, nameof(condition));
            // Leaving the source list removes the child's view model; the tree is then revalidated
            // from the root.
            _source.Remove(condition);
            Model.Conditions.Remove(condition);
            Validate();
        }

        /// <inheritdoc />
        public void OnAddCondition()
        {
            var condition = new GraphicalComparisonCondition();
            Model.Conditions.Add(condition);
            _source.Add(condition);
        }

        /// <inheritdoc />
        public void OnAddGroup()
        {
            // The new subgroup starts with one comparison condition rather than empty.
            var innerCondiiton = new GraphicalComparisonCondition();
            var group = new GraphicalConditionGroup();
            group.Conditions.Add(innerCondiiton);
            Model.Conditions.Add(group);
            _source.Add(group);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        /// <summary>
        /// Worked example: on a depth-3 group _validator is null, so it calls its depth-2 group,
        /// which calls the root; the root's result is stored as ValidationResult at all three
        /// levels and returned.
        /// </summary>
        public ValidationResult Validate()
        {
            // Conditions should only be validated once in the hierarchy. We do that
            // from the highest level only (depth == 1).
            ValidationResult = _validator?.Validate(this) ??
                               Group.Validate();

            return ValidationResult;
        }

        private IDisposable Initialize(IGraphicalConditionViewModelFactory viewModelFactory)
        {
            _source.AddRange(Model.Conditions);

            // Publish shares one subscription to the source list between the count and the view
            // model pipeline; nothing flows until the Connect further down.
            IConnectableObservable<IChangeSet<IGraphicalCondition>> conditionChangeSet =
                _source.Connect().Publish();

            _conditionCount = conditionChangeSet.ForAggregation()
                                                .Count()
                                                .ToProperty(this, x => x.ConditionCount, scheduler: RxApp.MainThreadScheduler);

            // Arguments run left to right: Bind assigns _conditions before the next argument reads
            // Conditions, and conditionChangeSet.Connect comes after every subscriber is attached,
            // so none misses the model conditions loaded above.
            return new CompositeDisposable(_source,
                                           _conditionCount,
                                           conditionChangeSet.Transform(condition => viewModelFactory.CreateConditionViewModel(this, condition))
                                                             .ObserveOn(RxApp.MainThreadScheduler)
                                                             .Bind(out _conditions)
                                                             .DisposeMany()
                                                             .ToCollection()
                                                             .Subscribe(OnConditionsChanged),
                                           Conditions.ToObservableChangeSet()
                                                     .AutoRefresh(x => x.Remove)
                                                     .MergeMany(_ => WhenAnyConditionRemoved()).Subscribe(OnRemove),
                                           conditionChangeSet.Connect(),
                                           this.WhenAnyValue(x => x.LogicalOperator).Subscribe(x => Model.LogicalOperator = x));
        }

        /// <summary>
        /// Example: when the only condition of a nested group is removed, _source.Count becomes 0,
        /// so the group asks its parent to remove its model, which can cascade further up.
        /// </summary>
        private void OnRemove(IGraphicalCondition condition)
        {
            _source.Remove(condition);
            Model.Conditions.Remove(condition);

            if (_source.Count == 0 && Group != null)
            {
                Group.RemoveCondition(Model);
            }

            Validate();
        }

        private void OnConditionsChanged(IReadOnlyCollection<IConditionViewModel> items)
        {
            // Example with three children: positions become 0, 1 and 2, and only index 2 gets
            // IsLast; these values drive each child's Remove can-execute.
            int count = items.Count;
            for (var index = 0; index < count; index++)
            {
                items.ElementAt(index).IsLast = index == count - 1;
                items.ElementAt(index).Position = index;
            }

            Validate();
        }

        private IObservable<IGraphicalCondition> WhenAnyConditionRemoved()
        {
            return Observable.Merge(Conditions.Select(x => x.Remove.Select(_ => x.Model)));
        }
    }
}
