/*
 * Keeps a comparison condition's model in step with editors for its left operand, operator and
 * right operand. The left operand editor is made once. When its data source changes, the model's
 * right operand and operator are reset, the operator list is rebuilt from the left operand's type,
 * and a new right operand editor is created from the updated model. The operator list is a
 * DynamicData source bound on the main thread, and each change to it copies the model's operator
 * back into the selection. Right operand edits flow into the model and validate the whole
 * containing group.
 */
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ComparisonConditionViewModel : ConditionViewModel, IComparisonConditionViewModel
    {
        private readonly SerialDisposable _conditionOperatorSelector;
        private readonly SerialDisposable _rightOperandCleanup;
        private readonly IGraphicalConditionViewModelFactory _viewModelFactory;
        /// <summary>
        /// Source of the operators offered to the view; it is only filled from
        /// GetConditionOperators, so its contents follow the left operand's type.
        /// </summary>
        private readonly SourceList<ConditionOperator> _operators;
        private readonly IDisposable _cleanUp;
        private IDataSourceViewModel _leftOperand;
        private IDataSourceViewModel _rightOperand;
        private ConditionOperator? _conditionOperator;

        public ComparisonConditionViewModel(IConditionGroupViewModel containingGroup, GraphicalComparisonCondition condition, IGraphicalConditionViewModelFactory viewModelFactory)
            : base(containingGroup, condition)
        {
            _conditionOperatorSelector = new SerialDisposable();
            _rightOperandCleanup = new SerialDisposable(); 
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            Ensure.Any.IsNotNull(condition, nameof(condition));

            // Created before the right operand and the operator list, since GetConditionOperators
            // reads the left operand's data source.
            LeftOperand = viewModelFactory.CreateLeftOperandViewModel(condition);

            InitRightOperand();

            _operators = new SourceList<ConditionOperator>();
            _operators.AddRange(GetConditionOperators());

            // Each list change, delivered on the main thread, sets ConditionOperator from
            // Model.Operator, so after a reset the selection matches the model instead of keeping
            // an old choice.
            var operatorUpdater = _operators
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out var results)
                .Do(_ =>
                {
                    ConditionOperator = Model.Operator;
                }).Subscribe();


            Operators = results;

            // Watch for changes to Left Operand, and update available operators
            this.WhenAnyValue(x => x.LeftOperand.DataSource)
                .Skip(1)
                .Subscribe(OnLeftOperandDataSourceChanged);

            // Update the underlying condition object when changing between comparison and connection operators
            this.WhenAnyValue(x => x.ConditionOperator)
                .Skip(1)
                .BindTo(condition, x => x.Operator);

            // Disposing tears down the operator pipeline, the list, the left editor and the
            // current right editor's subscriptions together.
            _cleanUp = new CompositeDisposable
            {
                operatorUpdater,
                _operators,
                _leftOperand,
                _rightOperandCleanup,
                _conditionOperatorSelector,
            };
        }

        /// <summary>
        /// The cast holds because the constructor only accepts a GraphicalComparisonCondition.
        /// </summary>
        public new GraphicalComparisonCondition Model => (GraphicalComparisonCondition)base.Model;

        private void OnLeftOperandDataSourceChanged(IDataSource dataSource)
        {
            // The model is reset before the operator list is rebuilt, so the list's update handler
            // copies the None operator back into ConditionOperator.
            ConditionOperator = null;
            Model.LeftOperand = dataSource;
            // Cleared here because InitRightOperand builds the replacement editor from Model, so
            // the editor sees NullDataSource.Instance and not the previous right operand.
            Model.RightOperand = NullDataSource.Instance;
            Model.Operator = Evmeto.RunbookStudio.Models.ConditionOperator.None;


            // Reset the list of available operators when the left operand datasource changes      
            _operators.Edit(updater =>
            {
                // Clearing and refilling inside Edit reaches subscribers as one change set rather
                // than two.
                var conditionOperators = GetConditionOperators();
                updater.Clear();
                updater.AddRange(conditionOperators);
            });
            // Recreate right operand
            InitRightOperand();
        }

        private void InitRightOperand()
        {
            // Assigning _rightOperandCleanup.Disposable disposes the previous editor and its
            // bindings, so only the newest editor writes to the model; WhenAnyValue emits the
            // current data source at once, so Model.RightOperand and validation refresh as soon as
            // it is installed.
            var operandEditor = _viewModelFactory.CreateRightOperandViewModel(Model);
            RightOperand = operandEditor;

            // Sync underlying condition object with the values in the editors 
            _rightOperandCleanup.Disposable = new CompositeDisposable
            {
                operandEditor,
                operandEditor.WhenAnyValue(x => x.DataSource)
                    .BindTo(Model, x => x.RightOperand),

                operandEditor.WhenAnyValue(x => x.DataSource)
                    .Subscribe(_ => Validate()),
            };
        }

        private IEnumerable<ConditionOperator> GetConditionOperators()
        {
            // Starts from every ConditionOperator value and keeps those ConditionOperatorEx
            // reports as supported for the underlying type named by the left operand's data
            // source.
            var type = TypeHelper.GetUnderlyingTypeFromName(LeftOperand.DataSource.TypeName);
            var values = Enum.GetValues(typeof(ConditionOperator)).Cast<ConditionOperator>();
            return ConditionOperatorEx.GetSupportedTypes(values, type);
        }

        public ReadOnlyObservableCollection<ConditionOperator> Operators { get; }

        public IDataSourceViewModel LeftOperand
        {
            get { return _leftOperand; }
            private set { this.RaiseAndSetIfChanged(ref _leftOperand, value); }
        }

        public ConditionOperator? ConditionOperator
        {
            get { return _conditionOperator; }
            set { this.RaiseAndSetIfChanged(ref _conditionOperator, value); }
        }

        // The right operand editor is per type, the idea being to restrict the editor to only allow the required inputs
        public IDataSourceViewModel RightOperand
        {
            get { return _rightOperand; }
            private set { this.RaiseAndSetIfChanged(ref _rightOperand, value); }
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        /// <summary>
        /// Validation covers the containing group, not only this condition; the result is stored on
        /// this view model and also returned.
        /// </summary>
        public FluentValidation.Results.ValidationResult Validate()
        {
            ValidationResult = Group.Validate();
            return ValidationResult;
        }
    }
}
