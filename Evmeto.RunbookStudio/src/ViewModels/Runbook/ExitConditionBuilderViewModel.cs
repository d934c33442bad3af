/*
 * Dialog for editing an activity's exit condition as a tree of groups and comparisons. It works on
 * a deep copy wrapped as a group, and the copy reaches the caller through `Result` only after
 * `SaveAndClose`. The root condition view model's validation result is mirrored into
 * `ValidationResult`, which enables `SaveAndClose` and supplies `ErrorMessage`. Nested factories
 * choose the view model for each condition node and operand. The left operand is limited to retry
 * data or not configured. The right operand's choices depend on the left operand's type name.
 */
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ExitConditionBuilderViewModel : ReactiveObject, IDialogViewModel<IGraphicalCondition>
    {
        public ExitConditionBuilderViewModel(IActivityViewModel activity, IGraphicalCondition condition, IMessageService messageService, IViewModelFactory viewModelFactory)
        {
            Ensure.Any.IsNotNull(condition, nameof(condition));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));
            Ensure.Any.IsNotNull(activity, nameof(activity));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Deep-copying keeps the caller's condition unchanged until save. `MakeGroup` wraps
            // the copy so the root is always a group, and its result is treated as non-null.
            _condition = Models.Extensions.GraphicalConditionEx.MakeGroup(condition.DeepCopy())!;
            // One factory, bound to this activity's model, creates every node in the tree.
            var factory = new ConditionFactory(activity.Model, viewModelFactory);
            RetryCondition = viewModelFactory.CreateConditionViewModel(_condition, factory);

            var validationIsValid = this.WhenAnyValue(x => x.ValidationResult.IsValid);
            // The command can run only while the current validation result is valid.
            SaveAndClose = ReactiveCommand.Create(OnSave, validationIsValid);
            // Exceptions from the save command are shown through the message service instead of
            // propagating.
            SaveAndClose.ThrownExceptions.Subscribe(messageService.ShowError);

            // This mirrors the root condition's validation result on the main thread, so nested
            // edits feed the save gate and the error text.
            this.WhenAnyValue(x => x.RetryCondition.ValidationResult)
                .ObserveOnMainThread()
                .BindTo(this, x => x.ValidationResult);

            // Only the first error's message is shown, and the text is empty when there are no
            // errors. Null results are skipped, and the property starts as "" on the main thread
            // scheduler.
            _errorMessage = this.WhenAnyValue(x => x.ValidationResult)
                .WhereNotNull()
                .Select(validationResult => validationResult.Errors.FirstOrDefault()?.ErrorMessage ?? "")
                .ToProperty(this, x => x.ErrorMessage, "", false, RxApp.MainThreadScheduler);
        }

        private void OnSave()
        {
            // `Result` is set before `DialogResult`, so code reacting to the dialog closing
            // already sees the saved condition.
            Result = Optional.Some(_condition);
            DialogResult = true;
        }

        public string ErrorMessage => _errorMessage.Value;

        public IConditionViewModel RetryCondition
        {
            get => _retryCondition;
            set => this.RaiseAndSetIfChanged(ref _retryCondition, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveAndClose { get; }

        public ValidationResult ValidationResult
        {
            get => _validationResult;
            private set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        public Optional<IGraphicalCondition> Result { get; private set; } = Optional<IGraphicalCondition>.None;

        private readonly ObservableAsPropertyHelper<string> _errorMessage;
        private IConditionViewModel _retryCondition;
        private ValidationResult _validationResult;
        private bool? _dialogResult;
        private readonly IGraphicalCondition _condition;

        public void Dispose()
        {
            // Disposes the root condition view model created in the constructor.
            RetryCondition?.Dispose();
        }

        /// <summary>
        /// Maps comparisons and groups to their view models and passes itself along, so nested
        /// nodes are built by the same factory. Any other condition type throws
        /// `ArgumentOutOfRangeException`.
        /// </summary>
        private class ConditionFactory(Activity activity, IViewModelFactory viewModelFactory) : IGraphicalConditionViewModelFactory
        {
            private readonly Activity _activity = Ensure.Any.IsNotNull(activity);
            private readonly IViewModelFactory _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

            public IConditionViewModel CreateConditionViewModel(IConditionGroupViewModel containingGroup, IGraphicalCondition condition)
            {
                return condition switch
                {
                    GraphicalComparisonCondition comparison => new ComparisonConditionViewModel(containingGroup, comparison, this),
                    GraphicalConditionGroup group => new ConditionGroupViewModel(containingGroup, group, this),
                    _ => throw new ArgumentOutOfRangeException(nameof(condition))
                };
            }

            public IDataSourceViewModel CreateLeftOperandViewModel(GraphicalComparisonCondition condition)
            {
                Ensure.Any.IsNotNull(condition, nameof(condition));

                // A missing left operand is replaced by a `NullDataSource`, so the operand view
                // model always has a source to show.
                var leftOperand = condition.LeftOperand ?? new NullDataSource();
                var factory = new LeftOperandFactory(_viewModelFactory);

                return _viewModelFactory.CreateComparisonConditionOperandViewModel(leftOperand, factory);
            }

            public IDataSourceViewModel CreateRightOperandViewModel(GraphicalComparisonCondition condition)
            {
                Ensure.Any.IsNotNull(condition, nameof(condition));

                // The right operand's factory receives the current left operand, so the right-hand
                // choices match the left operand's type at the moment this view model is created.
                var rightOperand = condition?.RightOperand ?? NullDataSource.Instance;
                var factory = new RightOperandFactory(_activity, condition.LeftOperand ?? NullDataSource.Instance, _viewModelFactory);

                return _viewModelFactory.CreateComparisonConditionOperandViewModel(rightOperand, factory);
            }
        }

        /// <summary>
        /// Restricts the left operand to retry data. Any other source is shown as not configured.
        /// </summary>
        private class LeftOperandFactory(IViewModelFactory viewModelFactory) : IDataSourceViewModelFactory
        {
            private readonly IViewModelFactory _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

            public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
            {
                return dataSource switch
                {
                    RetryDataDataSource retryData => _viewModelFactory.CreateRetryDataDataSourceViewModel(retryData),
                    _ => _viewModelFactory.CreateNotConfiguredDataSourceViewModel()
                };
            }

            /// <summary>
            /// Offers exactly two choices: not configured and retry data.
            /// </summary>
            public IEnumerable<DataSourceType> GetDataSources()
            {
                yield return DataSourceType.NotConfigured;
                yield return DataSourceType.RetryData;
            }
        }

        /// <summary>
        /// Builds right-operand view models whose allowed source types and constant typing follow
        /// the left operand's type.
        /// </summary>
        private class RightOperandFactory : IDataSourceViewModelFactory
        {
            public RightOperandFactory(Activity activity, IDataSource leftOperand, IViewModelFactory viewModelFactory)
            {
                _activity = Ensure.Any.IsNotNull(activity);
                _leftOperand = Ensure.Any.IsNotNull(leftOperand, nameof(leftOperand));
                _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

                // The left operand's type is resolved once here. For example, a retry-count source
                // carries `typeof(int).FullName`, "System.Int32", so `_dataType` becomes `int`.
                var typeName = _leftOperand.TypeName;
                _dataType = TypeHelper.GetUnderlyingTypeFromName(typeName);
            }

            public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
            {
                if (dataSource is ActivityOutputDataSource output)
                {
                    // Activity outputs are drawn from the ancestors of this activity.
                    IEnumerable<Activity> activities = _activity.FindAncestors();
                    return _viewModelFactory.CreateDataSourceViewModel(output, _activity, activities);
                }

                if (dataSource is VariableAssetDataSource variableAsset)
                {
                    return _viewModelFactory.CreateDataSourceViewModel(variableAsset);
                }

                if (dataSource is RunbookParameterDataSource runbookParameter)
                {
                    IGraphicalRunbook runbook = _activity.Runbook;
                    return _viewModelFactory.CreateDataSourceViewModel(runbookParameter, runbook);
                }

                if (dataSource is ConstantValueDataSource constant)
                {
                    // A constant is forced to the left operand's type. A missing value gets that
                    // type's default, and `TypeName` becomes, for example, "System.Int32" when the
                    // left side is an `int`.
                    constant.Value ??= _dataType.GetDefaultValue();
                    constant.TypeName = _dataType.FullName!;

                    return _viewModelFactory.CreateDataSourceViewModel(constant, Array.Empty<string>());
                }

                if (dataSource is PowerShellExpressionDataSource expression)
                {
                    return _viewModelFactory.CreateDataSourceViewModel(expression, _activity);
                }

                if (dataSource is EmptyStringConstantValueDataSource)
                {
                    return _viewModelFactory.CreateEmptyStringConstantDataSourceViewModel();
                }

                if (dataSource is NullConstantValueDataSource)
                {
                    return _viewModelFactory.CreateNullConstantValueDataSourceViewModel();
                }

                // Any source type not matched above is shown as not configured.
                return _viewModelFactory.CreateNotConfiguredDataSourceViewModel();
            }

            public IEnumerable<DataSourceType> GetDataSources()
            {
                // The choices depend on the left type. For an `int`, there is no empty-string
                // option and no null option because `int` is a value type. A string adds both of
                // those.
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

                // Runbook parameters are offered only when the runbook defines at least one.
                if (_activity.Runbook.Parameters.Any())
                {
                    yield return DataSourceType.RunbookParameter;
                }

                yield return DataSourceType.PowerShellExpression;
                yield return DataSourceType.VariableAsset;
            }

            private readonly Type _dataType;
            private readonly Activity _activity;
            private readonly IDataSource _leftOperand;
            private readonly IViewModelFactory _viewModelFactory;
        }
    }
}
