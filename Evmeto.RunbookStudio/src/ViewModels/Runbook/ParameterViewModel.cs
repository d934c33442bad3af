/*
 * Represents one parameter of an activity in the editor. It lists the data source kinds the
 * parameter's type allows, keeps a designer view model for the chosen kind, and pushes the
 * designer's data source back to the parent activity. Changing DataSourceType builds a new
 * designer, reusing the parent's stored value when its kind matches, and disposes the previous
 * one. The designer's description and configured state are mirrored into properties. Expansion
 * state is reported to the parent, and each change to the parent's validation result recomputes
 * HasErrors and ErrorInfo for this parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using Parameter = Evmeto.RunbookStudio.Models.Parameter;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ParameterViewModel : ReactiveObject, IParameterViewModel
    {
        private readonly ObservableAsPropertyHelper<IDataSourceViewModel> _designer;
        private readonly ObservableAsPropertyHelper<bool> _isConfigured;
        private readonly IParameterizedActivityViewModel _parent;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        /// <summary>
        /// Lazy, so the type name is parsed once, on the first read of TypeName.
        /// </summary>
        private readonly Lazy<string> _typeName;
        private DataSourceType _dataSourceType;
        private string _description;
        private string _errorInfo;
        private bool _hasErrors;
        private bool _isExpanded;

        public ParameterViewModel(IParameterizedActivityViewModel parent,
            Parameter parameter, 
            IViewModelFactory viewModelFactory)
        {
            _parent = EnsureArg.IsNotNull(parent, nameof(parent));
            Parameter = EnsureArg.IsNotNull(parameter, nameof(parameter));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            ParameterType = parameter.TypeName.GetUnderlyingTypeFromName();
            _typeName = new Lazy<string>(() => parameter.TypeName.ParseTypeName());

            // The initial DataSourceType is taken from the kind of the value already stored on the
            // parent under this parameter's id.
            parent.TryGetParameterValue(parameter.Id, out var originalDataSource);
            // The list is computed once here, so later changes to the parent's links or the
            // runbook's parameters do not alter the offered kinds.
            DataSources = ListDataSources().ToList();
            DataSourceType = originalDataSource.GetTypeCode();

            // Do runs before ToProperty stores the new designer, so Designer still refers to the
            // previous one and is disposed just before it is replaced.
            this.WhenAnyValue(x => x.DataSourceType)
                .Select(CreateDataSourceViewModel)
                .Do(_ =>
                {
                    Designer?.Dispose();
                })
                .ToProperty(this, x => x.Designer, out _designer, true)
                .DisposeWith(_cleanUp);

            // The expression follows Designer, so when a new designer is built, Description tracks
            // the new designer's description.
            this.WhenAnyValue(x => x.Designer.Description)
                .BindTo(this, x => x.Description)
                .DisposeWith(_cleanUp);

            // Skip(1) avoids writing the initial data source back. Every later data source change,
            // including one caused by a designer swap, is passed to the parent's
            // SetParameterValue.
            this.WhenAnyValue(x => x.Designer.DataSource)
                .Skip(1)
                .Subscribe(x => _parent.SetParameterValue(parameter.Id, x));

            // A parameter counts as configured only when its designer holds a data source that is
            // not a NullDataSource.
            this.WhenAnyValue(x => x.Designer.DataSource)
                .Select(x => x != null && !(x is NullDataSource))
                .ToProperty(this, x => x.IsConfigured, out _isConfigured)
                .DisposeWith(_cleanUp);

            // Skip(1) keeps the initial false from being reported, so only real expand or collapse
            // changes reach the parent.
            this.WhenAnyValue(x => x.IsExpanded)
                .Skip(1)
                .Subscribe(isExpaneded => _parent.MarkExpanded(parameter, isExpaneded));

            // A null validation result is treated as an empty one, so a parameter with a stored
            // value shows no errors.
            this.WhenAnyValue(x => x._parent.ValidationResult)
                .Select(x => x ?? new ValidationResult())
                .Subscribe(UpdateValidation)
                .DisposeWith(_cleanUp);
        }

        public DataSourceType DataSourceType
        {
            get => _dataSourceType;
            set => this.RaiseAndSetIfChanged(ref _dataSourceType, value);
        }

        public IDataSourceViewModel Designer => _designer.Value;

        public string ErrorInfo
        {
            get => _errorInfo;
            private set => this.RaiseAndSetIfChanged(ref _errorInfo, value);
        }

        public bool HasErrors
        {
            get => _hasErrors;
            private set => this.RaiseAndSetIfChanged(ref _hasErrors, value);
        }

        public Parameter Parameter { get; }

        /// <summary>
        /// Switching to NotConfigured goes through the DataSourceType pipeline, which builds a new
        /// designer and disposes the old one.
        /// </summary>
        public void Clear()
        {
            DataSourceType = DataSourceType.NotConfigured;
        }

        public void Dispose()
        {
            Designer?.Dispose();
            _cleanUp?.Dispose();
        }

        public IEnumerable<DataSourceType> DataSources { get; }
        public string Description
        {
            get => _description;
            private set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public string DisplayName => Parameter.DisplayName;

        public string Hint => Parameter.Description;

        public string Id => Parameter.Id;

        public bool IsConfigured => _isConfigured.Value;

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public bool IsRequired => Parameter.IsRequired;

        public Type ParameterType { get; }

        public string TypeName => _typeName.Value;

        public override string ToString()
        {
            return DisplayName + " (" + TypeName + ")";
        }

        /// <summary>
        /// The parent's stored data source is reused only when its kind equals the requested one;
        /// otherwise a fresh data source of the requested kind is created.
        /// </summary>
        private IDataSourceViewModel CreateDataSourceViewModel(DataSourceType dataSourceType)
        {
            if (_parent.TryGetParameterValue(Id, out var originalDataSource) 
                && originalDataSource.GetTypeCode() == dataSourceType)
            {
                return _viewModelFactory.CreateDataSourceViewModel(_parent.Model, Parameter, originalDataSource);
            }

            return _viewModelFactory.CreateDataSourceViewModel(_parent.Model, Parameter, CreateDataSource(dataSourceType));
        }

        /// <summary>
        /// Kinds other than ConstantValue are created by the CreateDataSource extension. A constant
        /// value gets a type-appropriate default and the parameter type's full name.
        /// </summary>
        private IDataSource CreateDataSource(DataSourceType dataSourceType)
        {
            if (dataSourceType != DataSourceType.ConstantValue)
            {
                return dataSourceType.CreateDataSource();
            }

            var defaultValue = GetDefaultConstantValue();
            return new ConstantValueDataSource(defaultValue)
            {
                TypeName = ParameterType.FullName
            };
        }

        /// <summary>
        /// Defaults are false for a switch, the current UTC time for DateTime, null for reference
        /// types, and the zero value for other value types via Activator (for example, int gives
        /// 0).
        /// </summary>
        private object GetDefaultConstantValue()
        {
            if (ParameterType == typeof(SwitchParameter))
            {
                return false;
            }

            if (ParameterType == typeof(DateTime))
            {
                return DateTime.UtcNow;
            }

            if (!ParameterType.IsValueType)
            {
                return null;
            }
                
            return Activator.CreateInstance(ParameterType);
        }

        /// <summary>
        /// Constant values are not offered when the type could not be resolved or the parameter is
        /// a password.
        /// </summary>
        private bool IsConstantValueSupported()
        {
            if (ParameterType == null)
            {
                return false;
            }

            if (Parameter.IsPassword)
            {
                return false;

            }

            return ParameterType.IsConstantValueDataSourceSupported();
        }

        /// <summary>
        /// An unresolved type allows null. For arrays the element type decides. Value-type elements
        /// never allow null, so int[] gives false. Otherwise null is allowed when the parameter is
        /// optional or permits null, so a required string[] without AllowNull gives false.
        /// </summary>
        private bool IsNullConstantValueSupported()
        {
            if (ParameterType == null)
            {
                return true;
            }

            var type = ParameterType.IsArray ? ParameterType.GetElementType() : ParameterType;

            if (type == null || type.IsValueType)
            {
                return false;
            }

            return !Parameter.IsRequired || Parameter.AllowNull;
        }

        /// <summary>
        /// Kinds are yielded in this order. NotConfigured always comes first, and
        /// PowerShellExpression then VariableAsset always come last. A parameter typed as object is
        /// offered all three asset kinds.
        /// </summary>
        private IEnumerable<DataSourceType> ListDataSources()
        {
            yield return DataSourceType.NotConfigured;

            // Activity output is offered only when the parent activity has at least one parent.
            if (_parent.Parents.Any())
            {
                yield return DataSourceType.ActivityOutput;
            }

            if (ParameterType == typeof(PSCredential) || ParameterType == typeof(object))
            {
                yield return DataSourceType.CredentialAsset;
            }

            if (ParameterType == typeof(X509Certificate2) || ParameterType == typeof(object))
            {
                yield return DataSourceType.CertificateAsset;
            }

            if (ParameterType == typeof(Hashtable) || ParameterType == typeof(object))
            {
                yield return DataSourceType.ConnectionAsset;
            }

            if (IsConstantValueSupported())
            {
                yield return DataSourceType.ConstantValue;
            }

            // An empty string is offered for string parameters only when they are optional or
            // explicitly allow empty strings.
            if (ParameterType == typeof(string))
            {
                if (!Parameter.IsRequired || Parameter.AllowEmptyString)
                {
                    yield return DataSourceType.EmptyStringConstantValue;
                }
            }

            if (IsNullConstantValueSupported())
            {
                yield return DataSourceType.NullConstantValue;
            }

            // Runbook parameters are offered only when the runbook declares at least one
            // parameter.
            if (_parent.Runbook.Parameters.Count != 0)
            {
                yield return DataSourceType.RunbookParameter;
            }

            yield return DataSourceType.PowerShellExpression;

            yield return DataSourceType.VariableAsset;
        }

        /// <summary>
        /// With a stored value, the errors shown are those whose AttemptedValue is this exact
        /// Parameter instance (reference equality), joined one per line. Without a stored value,
        /// validator output is ignored: required parameters get a fixed message and optional ones
        /// are cleared.
        /// </summary>
        private void UpdateValidation(ValidationResult validationResult)
        {
            if (_parent.TryGetParameterValue(Parameter.Id, out var _))
            {
                var errors = validationResult.Errors
                    .Where(x => ReferenceEquals(x.AttemptedValue, Parameter))
                    .ToList();

                HasErrors = errors.Any();
                ErrorInfo = HasErrors
                    ? string.Join(Environment.NewLine, errors)
                    : string.Empty;
            }
            else
            {
                if (IsRequired)
                {
                    HasErrors = true;
                    ErrorInfo = "You must configure all mandatory parameters.";
                }
                else
                {
                    HasErrors = false;
                    ErrorInfo = string.Empty;
                }
            }
        }
    }
}
