/*
 * Lets a dialog edit a link's condition without touching the caller's object until save: the
 * incoming condition goes through DeepCopy and MakeGroup, and a view model tree is built over that
 * group. The nested ConditionFactory builds each comparison and group view model, and for each
 * comparison it builds a LeftOperandFactory or RightOperandFactory that decides which data source
 * kinds are offered. Validation flows from LinkCondition into ValidationResult, which both enables
 * SaveAndClose and supplies ErrorMessage. Saving fills Result from the edited group and then sets
 * DialogResult to true.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ActivityLinkConditionEditorViewModel : ReactiveObject, IDialogViewModel<IGraphicalCondition>
    {
        private readonly ObservableAsPropertyHelper<string> _errorMessage;
        /// <summary>
        /// The group that the view model tree edits in place; OnSave hands this same object back
        /// through Result.
        /// </summary>
        private readonly GraphicalConditionGroup _condition;
        private IConditionViewModel _linkCondition;
        private ValidationResult _validationResult;
        private bool? _dialogResult;

        /// <summary>
        /// Stays None until a save, and is also None when the saved group holds no conditions.
        /// </summary>
        public Optional<IGraphicalCondition> Result { get; private set; } = Optional<IGraphicalCondition>.None;

        public ActivityLinkConditionEditorViewModel(IActivityLinkViewModel parent,
            IGraphicalCondition condition,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
        {
            Ensure.That(condition, nameof(condition)).IsNotNull();
            Ensure.That(messageService, nameof(messageService)).IsNotNull();
            Ensure.That(parent, nameof(parent)).IsNotNull();
            Ensure.That(viewModelFactory, nameof(viewModelFactory)).IsNotNull();

            // The parent activity is looked up only so that the constructor fails early when it
            // cannot be found in the runbook; the value is not used afterwards.
            var parentActivity = parent.Runbook.GetActivity(parent.ParentActivityId);
            Ensure.That(parentActivity, "parentActivity").IsNotNull();

            _condition = condition.DeepCopy().MakeGroup();
            var conditionFactory = new ConditionFactory(parent, viewModelFactory);
            // The factory is passed in so that nested groups, comparisons and their operands are
            // all created through ConditionFactory below.
            LinkCondition = viewModelFactory.CreateConditionViewModel(_condition, conditionFactory);

            // Save can run only while the mirrored ValidationResult reports IsValid as true.
            var isInputValid = this.WhenAnyValue(x => x.ValidationResult.IsValid);
            SaveAndClose = ReactiveCommand.Create(OnSave, isInputValid);
            // Any exception thrown by OnSave is shown through the message service instead of
            // reaching the caller.
            SaveAndClose.ThrownExceptions
                .Subscribe(messageService.ShowError);

            // Copies the child view model's validation result onto this object, delivered through
            // ObserveOnMainThread, so the two members above have one local source to watch.
            this.WhenAnyValue(x => x.LinkCondition.ValidationResult)
                .ObserveOnMainThread()
                .BindTo(this, x => x.ValidationResult);

            // Only the first error is shown: with two errors, the first one's message appears, and
            // with none the text is empty. Null results are skipped, so the previous message
            // stays.
            _errorMessage = this.WhenAnyValue(x => x.ValidationResult)
                .WhereNotNull()
                .Select(validationResult => validationResult.Errors.FirstOrDefault()?.ErrorMessage ?? string.Empty)
                .ToProperty(this, x => x.ErrorMessage, string.Empty);
        }

        public IConditionViewModel LinkCondition
        {
            get { return _linkCondition; }
            set { this.RaiseAndSetIfChanged(ref _linkCondition, value); }
        }

        public string ErrorMessage => _errorMessage.Value;

        public ReactiveCommand<Unit, Unit> SaveAndClose { get; }

        public ValidationResult ValidationResult
        {
            get { return _validationResult; }
            private set { this.RaiseAndSetIfChanged(ref _validationResult, value); }
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { this.RaiseAndSetIfChanged(ref _dialogResult, value); }
        }

        public void Dispose()
        {
            LinkCondition?.Dispose();
        }

        private void OnSave()
        {
            // Removing every condition in the dialog saves as None rather than as an empty group.
            Result = _condition.Conditions.Any()
                    ? Optional<IGraphicalCondition>.Create(_condition)
                    : Optional<IGraphicalCondition>.None;

            // Set after Result, so Result is already filled when the DialogResult change
            // notification is raised.
            DialogResult = true;
        }

        /// <summary>
        /// One instance serves the whole tree, because each condition view model receives this
        /// factory as its own and uses it to create its children.
        /// </summary>
        private class ConditionFactory : IGraphicalConditionViewModelFactory
        {
            private readonly IActivityLinkViewModel _activityLink;
            private readonly IViewModelFactory _viewModelFactory;

            public ConditionFactory(IActivityLinkViewModel activityLink, IViewModelFactory viewModelFactory)
            {
                _activityLink = Ensure.Any.IsNotNull(activityLink);
                _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);
            }

            public IConditionViewModel CreateConditionViewModel(IConditionGroupViewModel containingGroup, IGraphicalCondition condition)
            {
                // Chosen by runtime type; any IGraphicalCondition that is neither a comparison nor
                // a group throws ArgumentOutOfRangeException.
                switch (condition)
                {
                    case GraphicalComparisonCondition comparison:
                        return new ComparisonConditionViewModel(containingGroup, comparison, this);
                    case GraphicalConditionGroup group:
                        return new ConditionGroupViewModel(containingGroup, group, this);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(condition));
                }
            }

            public IDataSourceViewModel CreateLeftOperandViewModel(GraphicalComparisonCondition condition)
            {
                Ensure.That(condition, nameof(condition)).IsNotNull();

                // A comparison without a left operand is edited through NullDataSource.Instance,
                // which the left factory turns into a not-configured view model.
                var dataSource = condition.LeftOperand ?? NullDataSource.Instance;

                var factory = new LeftOperandFactory(_activityLink.Model, _viewModelFactory);
                return _viewModelFactory.CreateComparisonConditionOperandViewModel(dataSource, factory);
            }

            public IDataSourceViewModel CreateRightOperandViewModel(GraphicalComparisonCondition condition)
            {
                Ensure.That(condition, nameof(condition)).IsNotNull();

                var dataSource = condition?.RightOperand ?? NullDataSource.Instance;

                // The right operand's choices depend on the left operand's type, so a new factory
                // is built for each comparison; a missing left operand is passed as the null data source.
                var factory = new RightOperandFactory(_activityLink, condition.LeftOperand ?? NullDataSource.Instance, _viewModelFactory);
                return _viewModelFactory.CreateComparisonConditionOperandViewModel(dataSource, factory);
            }
        }

        private class LeftOperandFactory : IDataSourceViewModelFactory
        {
            private readonly IViewModelFactory _viewModelFactory;
            private readonly ActivityLink _activityLink;

            public LeftOperandFactory(ActivityLink activityLink, IViewModelFactory viewModelFactory)
            {
                _activityLink = Ensure.Any.IsNotNull(activityLink, nameof(activityLink));
                _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            }

            /// <summary>
            /// The left side offers no constants or PowerShell expressions; runbook parameters
            /// appear only when the runbook defines at least one.
            /// </summary>
            public System.Collections.Generic.IEnumerable<DataSourceType> GetDataSources()
            {
                yield return DataSourceType.NotConfigured;
                yield return DataSourceType.ActivityOutput;

                if (_activityLink.Runbook.Parameters.Any())
                {
                    yield return DataSourceType.RunbookParameter;
                }

                yield return DataSourceType.VariableAsset;
            }

            public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
            {
                switch (dataSource)
                {
                    case ActivityOutputDataSource activityOutputDataSource:
                        // Outputs can come from the link's parent activity and its ancestors, with
                        // the parent listed first through StartWith; the child activity is passed
                        // alongside.
                        var parentActivity = _activityLink.Runbook.GetActivity(_activityLink.ParentActivity);
                        var childActivity = _activityLink.Runbook.GetActivity(_activityLink.ChildActivity);
                        var ancestors = parentActivity.FindAncestors().StartWith(parentActivity);
                        return _viewModelFactory.CreateDataSourceViewModel(activityOutputDataSource, childActivity, ancestors);
                    case RunbookParameterDataSource runbookParameterDataSource:
                        var runbook = _activityLink.Runbook;
                        return _viewModelFactory.CreateDataSourceViewModel(runbookParameterDataSource, runbook);
                    case VariableAssetDataSource variableAssetDataSource:
                        return _viewModelFactory.CreateDataSourceViewModel(variableAssetDataSource);
                    // Any other source, NullDataSource included, is edited as not configured.
                    default:
                        return _viewModelFactory.CreateNotConfiguredDataSourceViewModel();
                }
            }
        }

        /// <summary>
        /// Restricts and shapes the right operand by the type resolved from the left operand's
        /// TypeName, so a comparison never offers a constant the left side cannot hold.
        /// </summary>
        private class RightOperandFactory : IDataSourceViewModelFactory
        {
            private readonly IActivityLinkViewModel _activityLink;
            private readonly IViewModelFactory _viewModelFactory;
            private readonly IDataSource _leftOperand;
            private readonly Type _dataType;

            public RightOperandFactory(IActivityLinkViewModel activityLink,
                IDataSource leftOperand,
                IViewModelFactory viewModelFactory)
            {
                _activityLink = Ensure.Any.IsNotNull(activityLink);
                _leftOperand = Ensure.Any.IsNotNull(leftOperand);
                _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

                var dataTypeName = _leftOperand.TypeName;
                _dataType = Common.Helpers.TypeHelper.GetUnderlyingTypeFromName(dataTypeName);
            }

            /// <summary>
            /// Example: a string left operand adds EmptyStringConstantValue and also
            /// NullConstantValue, because string is not a value type. An Int32 left operand gets
            /// neither, and gets ConstantValue only if IsConstantValueDataSourceSupported allows
            /// it.
            /// </summary>
            public System.Collections.Generic.IEnumerable<DataSourceType> GetDataSources()
            {
                yield return DataSourceType.NotConfigured;
                yield return DataSourceType.ActivityOutput;

                if (_dataType.IsConstantValueDataSourceSupported())
                {
                    yield return DataSourceType.ConstantValue;
                }

                if (_dataType == typeof(string))
                {
                    yield return DataSourceType.EmptyStringConstantValue;
                }

                if (!_dataType.IsValueType)
                {
                    yield return DataSourceType.NullConstantValue;
                }

                if (_activityLink.Runbook.Parameters.Count > 0)
                {
                    yield return DataSourceType.RunbookParameter;
                }

                yield return DataSourceType.PowerShellExpression;
                yield return DataSourceType.VariableAsset;
            }

            public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
            {
                switch (dataSource)
                {
                    case ActivityOutputDataSource activityOutputDataSource:
                        // Same ancestor rule as the left factory, but walked through the view
                        // model graph and mapped back to models with Select.
                        var parentActivity = _activityLink.GetParent();
                        var childActivity = _activityLink.GetChild();
                        var ancestors = parentActivity.GetAncestors()
                            .StartWith(parentActivity)
                            .Select(x => x.Model);
                        return _viewModelFactory.CreateDataSourceViewModel(activityOutputDataSource, childActivity.Model, ancestors);
                    case VariableAssetDataSource variableAssetDataSource:
                        return _viewModelFactory.CreateDataSourceViewModel(variableAssetDataSource);
                    case RunbookParameterDataSource runbookParameterDataSource:
                        var sourceRunbook = _activityLink.Runbook.Runbook;
                        return _viewModelFactory.CreateDataSourceViewModel(runbookParameterDataSource, sourceRunbook);
                    case ConstantValueDataSource constantValueDataSource:
                        // Mutates the incoming source so the constant takes the left operand's
                        // type. For an Int32 left operand, a null Value becomes GetDefaultValue's
                        // result for Int32, and TypeName is overwritten with "System.Int32" even
                        // if the constant held another type.
                        constantValueDataSource.Value = constantValueDataSource.Value ?? _dataType.GetDefaultValue();
                        constantValueDataSource.TypeName = _dataType.FullName;

                        return _viewModelFactory.CreateDataSourceViewModel(constantValueDataSource, Array.Empty<string>());
                    case PowerShellExpressionDataSource powerShellExpressionDataSource:
                        return _viewModelFactory.CreateDataSourceViewModel(powerShellExpressionDataSource, _activityLink.Model);

                    case EmptyStringConstantValueDataSource _:
                        return _viewModelFactory.CreateEmptyStringConstantDataSourceViewModel();
                    case NullConstantValueDataSource _:
                        return _viewModelFactory.CreateNullConstantValueDataSourceViewModel();
                    default:
                        return _viewModelFactory.CreateNotConfiguredDataSourceViewModel();
                }
            }
        }
    }
}
