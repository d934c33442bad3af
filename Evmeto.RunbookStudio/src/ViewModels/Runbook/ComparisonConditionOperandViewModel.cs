using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ComparisonConditionOperandViewModel : ReactiveObject, IDataSourceViewModel
    {
        private readonly IDataSourceViewModelFactory _viewModelFactory;
        /// <summary>
        /// Holds the subscriptions for the current editor only; assigning a new set disposes the
        /// previous editor and its bindings.
        /// </summary>
        private readonly SerialDisposable _cleanUp = new SerialDisposable();
        
        private IDataSourceViewModel _dataSourceEditor;
        private IDataSource _dataSource;
        private DataSourceType _dataSourceType;
        private Type _dataType;
        private string _description;
        private bool _isExpanded;
        private FluentValidation.Results.ValidationResult _validationResult = new FluentValidation.Results.ValidationResult();

        public ComparisonConditionOperandViewModel(IDataSource dataSource, IDataSourceViewModelFactory viewModelFactory)
        {
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Taken once as a list so the view can enumerate the choices more than once without
            // asking the factory again.
            DataSourceTypes = _viewModelFactory.GetDataSources().ToList();
            DataSource = Ensure.Any.IsNotNull(dataSource, nameof(dataSource));
            // Starts the selector on the type of the given source, so an existing operand opens
            // with its own source type.
            DataSourceType = dataSource.GetTypeCode();

            // Skip(1) drops the value raised on subscribing, so the data source passed in is kept
            // and not replaced by a fresh one of the same type.
            this.WhenAnyValue(x => x.DataSourceType)
                .Skip(1)
                .Subscribe(OnDataSourceTypeChanged);

            // Bind the right operand view model to take on the 
            // chosen operand type (i.e. constant, setting, etc.)
            InitDataSourceEditor();
        }

        /// <summary>
        /// Provides a single root view model per overall data source, which when serialized
        /// represents the entire configuration for that datasource
        /// </summary>
        public IDataSourceViewModel DataSourceEditor
        {
            get { return _dataSourceEditor; }
            private set { this.RaiseAndSetIfChanged(ref _dataSourceEditor, value); }
        }

        /// <summary>
        /// Gets or sets the type of the data source for this variable
        /// </summary>
        public DataSourceType DataSourceType
        {
            get { return _dataSourceType; }
            set { this.RaiseAndSetIfChanged(ref _dataSourceType, value); }
        } 

        /// <summary>
        /// Gets the collection of data source types.
        /// </summary>
        public IEnumerable<DataSourceType> DataSourceTypes { get; }

        /// <summary>
        /// Gets or sets the data type for the data source.
        /// </summary>
        public Type DataType
        {
            get { return _dataType; }
            set { this.RaiseAndSetIfChanged(ref _dataType, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in expanded; otherwise, <c>false</c> to collapse the instance.
        /// </value>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { this.RaiseAndSetIfChanged(ref _isExpanded, value); }
        }

        public IDataSource DataSource
        {
            get { return _dataSource; }
            private set { this.RaiseAndSetIfChanged(ref _dataSource, value); }
        }

        /// <summary>
        /// Gets or sets the description, if the datasource supports it. Property change notifications are raised for this property to support view bindings.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return _description; }
            private set { this.RaiseAndSetIfChanged(ref _description, value); }
        }

        /// <summary>
        /// Validator for IDataSourceViewModel
        /// </summary>
        private static readonly DataSourceViewModelValidator Validator = new DataSourceViewModelValidator();

        /// <summary>
        /// Disposes the current editor and its bindings. The DataSourceType subscription is not
        /// part of this.
        /// </summary>
        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        public FluentValidation.Results.ValidationResult ValidationResult
        {
            get { return _validationResult; }
            private set { this.RaiseAndSetIfChanged(ref _validationResult, value); }
        }

        /// <summary>
        /// Creates the data source editor view model, which provides an accurate representation of the selected
        /// data type, with the relevant source-specific properties. Keeps the DataSource property in sync with the
        /// data source in the data source editor.
        /// </summary>
        private void InitDataSourceEditor()
        {
            // The editor owns the source-specific properties, so a change of type needs a new
            // editor built for the new DataSource.
            IDataSourceViewModel operandEditor = _viewModelFactory.CreateDataSourceViewModel(DataSource); 
            DataSourceEditor = operandEditor;

            // Track changes to the operand
            _cleanUp.Disposable = new CompositeDisposable
            {
                operandEditor,
                operandEditor.WhenAnyValue(x => x.DataSource)
                    .Skip(1)
                    .BindTo(this, x => x.DataSource),

                operandEditor.WhenAnyValue(x => x.Description)
                    .BindTo(this, x => x.Description),

                operandEditor.WhenAnyValue(x => x.DataSource)
                    .Select(_ => Validator.Validate(this))
                    .BindTo(this, x => x.ValidationResult),
            };
        }

        /// <summary>
        /// Replaces the data source with a new one of the specified data source type
        /// </summary>
        private void OnDataSourceTypeChanged(DataSourceType dataSourceType)
        {
            DataSource = CreateDataSource(dataSourceType);

            InitDataSourceEditor();
        }

        private IDataSource CreateDataSource(DataSourceType dataSourceType)
        {
            // A constant is built from DataType's default value and type name; the other source
            // types come from the helper. A new right operand has no DataType yet, so its constant
            // starts untyped and the operand's factory gives it the left operand's type and default.
            return dataSourceType != DataSourceType.ConstantValue ?
                DataSourceTypeHelpers.CreateDataSource(dataSourceType) :
                new ConstantValueDataSource(_dataType?.GetDefaultValue()) { TypeName = _dataType?.FullName };
        }
    }
}
