/*
 * Base for dialogs that collect parameter values before a runbook job runs. Parameters go into a
 * cache keyed by id. Their current values are kept as JSON strings in ParameterValues, taken first
 * from the values passed in, then from the parameter's default, then from its type's default. A
 * shared pipeline turns the parameters into view models, sorted so that required ones come first.
 * Each view model's Value changes are written back through SetValue, and each view model gets the
 * validation result for its own id. The pipeline, bindings and count are disposed together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Newtonsoft.Json;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class RunbookJobViewModelBase
        : SaveDialogWindowBase,
            IRunbookJobViewModel
    {
        private readonly IDisposable _cleanup;
        private readonly ObservableAsPropertyHelper<int> _parameterCount;
        private readonly SourceCache<Models.Parameter, string> _parameters;

        protected RunbookJobViewModelBase(RunbookAsset runbookAsset, IEnumerable<Models.Parameter> parameters, IMessageService messageService, IReadOnlyDictionary<string, string> parameterValues = null)
            : base(messageService)
        {
            Runbook = Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));
            Ensure.Any.IsNotNull<IEnumerable<Models.Parameter>>(parameters, nameof(parameters));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            // Keyed by parameter id; if two parameters share an id, the later one replaces the
            // earlier.
            _parameters = new SourceCache<Models.Parameter, string>(x => x.Id);
            _parameters.AddOrUpdate(parameters);

            // Ids are matched without regard to case, so a supplied value for "name" fills the
            // parameter "Name".
            ParameterValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Must run before the pipeline below is connected, because
            // CreateRunbookJobParameterViewModel reads the initial value of each parameter from
            // ParameterValues.
            InitParameterValues(parameterValues ?? new Dictionary<string, string>());

            // Each parameter id becomes a property name for validation, which matches the
            // RaisePropertyChanged(id) calls in SetJsonValue.
            AddPropertiesForValidation(_parameters.Keys);

            // Required parameters come first, then parameters in order of display name. Publish
            // shares one transformed cache between the subscribers below, and nothing flows until
            // Connect is called.
            var runbookParameters = 
                _parameters
                    .Connect()
                    .Sort(SortExpressionComparer<Models.Parameter>
                        .Descending(x => x.IsRequired)
                        .ThenByAscending(x => x.DisplayName))
                    .Transform(CreateRunbookJobParameterViewModel)
                    .AsObservableCache()
                    .Connect()
                    .Publish();

            // Writes every edit in a parameter view model back into ParameterValues as JSON.
            var valueSubscription = runbookParameters
                .WhenAnyPropertyChanged("Value")
                .Subscribe(x => SetValue(x.Id, x.Value));

            // Binds on the UI thread for the view. DisposeMany disposes each parameter view model
            // when it is removed or when this subscription ends.
            var bindingSubscription = runbookParameters
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out var boundParameters)
                .DisposeMany()
                .Subscribe();

            Parameters = boundParameters;
            // Counts the parameter view models in the shared stream and publishes the count on the
            // UI thread as ParameterCount.
            _parameterCount = runbookParameters
                .ForAggregation()
                .Count()
                .ToProperty(this, x => x.ParameterCount, scheduler: RxApp.MainThreadScheduler);

            // runbookParameters.Connect() is the last entry, so the published stream starts only
            // after the value, binding and count subscribers are attached and all of them receive
            // the initial items.
            _cleanup = new CompositeDisposable
            {
                _parameters,
                _parameterCount,
                bindingSubscription,
                valueSubscription,
                runbookParameters.Connect()
            };
        }

        public int ParameterCount => _parameterCount.Value;

        public IDictionary<string, string> ParameterValues { get; }
        protected RunbookAsset Runbook { get; }
        public IEnumerable<IRunbookJobParameterViewModel> Parameters { get; }

        /// <summary>
        /// An unknown id is ignored. Otherwise the value is converted to the type named by the
        /// parameter's TypeName and stored as JSON, or as null when the converted value is null.
        /// </summary>
        public void SetValue(string id, object value)
        {
            var parameter = _parameters.Lookup(id).ValueOrDefault();
            if (parameter == null)
            {
                return;
            }

            var runbookParameterType = TypeHelper.GetUnderlyingTypeFromName(parameter.TypeName);

            var coercedValue = ObjectExtensions
                .ChangeTypeTo(value, runbookParameterType);

            var jsonString = coercedValue?.ToJsonValue();

            SetJsonValue(id, jsonString);
        }

        private void SetJsonValue(string id, string value)
        {
            // The indexer adds or replaces the entry, so a null JSON string is still stored under
            // the id.
            ParameterValues[id] = value;
            // The change is raised under the parameter id, so validation and bindings for that
            // parameter run again.
            this.RaisePropertyChanged(id);
        }

        /// <summary>
        /// Turns the stored JSON back into an object; an id with no entry gives null.
        /// </summary>
        public object GetValueOrDefault(string id)
        {
            return ParameterValues.TryGetValue(id, out var jsonValue)
                ? jsonValue.FromJsonString() : null;
        }

        /// <summary>
        /// Passes each view model's id and value through SetValue, so ids not in the cache are
        /// skipped.
        /// </summary>
        public void SetValues(IReadOnlyCollection<IRunbookJobParameterViewModel> parameters)
        {
            foreach (var parameter in parameters)
            {
                SetValue(parameter.Id, parameter.Value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _cleanup.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each view model receives only the validation messages for its own id, updated whenever
        /// ValidationResult changes.
        /// </summary>
        private IRunbookJobParameterViewModel CreateRunbookJobParameterViewModel(Models.Parameter parameter)
        {
            var validation = this
                .WhenAnyValue(x => x.ValidationResult)
                .Select(x => x.ForProperty(parameter.Id));

            return new RunbookJobParameterViewModel(
                parameter,
                validation,
                GetValueOrDefault(parameter.Id));
        }

        /// <summary>
        /// Precedence for each parameter: the supplied string, stored as given without conversion;
        /// otherwise its parsed default value; otherwise the default of the type named by TypeName.
        /// If none applies, the parameter gets no entry. Notifications are suppressed so that
        /// initialization raises no property changes.
        /// </summary>
        private void InitParameterValues(IReadOnlyDictionary<string, string> values)
        {
            using (SuppressChangeNotifications())
            {
                foreach (var parameter in _parameters.Items)
                {
                    if (values.TryGetValue(parameter.Id, out var value))
                    {
                        SetJsonValue(parameter.Id, value);
                        continue;
                    }

                    // Set a value to the runbook parameter null value or a default value based on the runbook
                    // parameter type.
                    value = ParseRunbookParameterDefaultValue(parameter.TypeName, parameter.DefaultValue);

                    // Type.GetType with false returns null for a name it cannot resolve, and such
                    // a parameter gets no entry.
                    if (string.IsNullOrEmpty(value))
                    {
                        //Parse the <type>.GetDefaultValue(); field.
                        var defaultValue = Type
                            .GetType(parameter.TypeName, false)
                            ?.GetDefaultValue();

                        if (defaultValue == null)
                        {
                            continue;
                        }

                        value = defaultValue.ToJsonValue();
                    }

                    SetJsonValue(parameter.Id, value);
                }
            }
        }

        /// <summary>
        /// Turns a PowerShell-style default into JSON for the string, int and bool type names,
        /// matched without regard to case. For example, 'abc' gives "abc" in quotes, 5 gives 5, and
        /// $true gives true. Any other type, or an empty default, gives null.
        /// </summary>
        public string ParseRunbookParameterDefaultValue(string typeName, object value)
        {
            var strValue = value?.ToString();

            if (string.IsNullOrEmpty(strValue))
            {
                return null;
            }

            switch (typeName.ToLower(CultureInfo.InvariantCulture))
            {
                case "system.string":
                case "string":
                    // Trim removes every leading and trailing single quote before serialization,
                    // so ''x'' also gives "x".
                    return JsonConvert.SerializeObject(strValue.Trim('\''));
                case "system.int32":
                case "int":
                    // The text is returned as written, with no check that it is a number.
                    return strValue;
                case "system.boolean":
                case "bool":
                    // Anything other than $true, including $false or 1, gives false.
                    return "$true".Equals(strValue, StringComparison.OrdinalIgnoreCase) ? "true" : "false";
            }

            return null;
        }
    }
}
