/*
 * Drives a dialog that creates or edits a connection asset in an automation account. The
 * constructor loads the account's connection types sorted by name; when an existing connection is
 * given, it resolves that connection's type, copies its field values and builds its field list.
 * Field definitions flow from a source list through the view model factory into field view models
 * bound to the UI, and edits on those view models are written back into a name-keyed value store.
 * DoSave copies that store onto the connection asset before uploading it. Changing the connection
 * type rebuilds the fields with default values and refreshes the license key, and validation
 * errors tagged with a field name are routed to that field's view model.
 */
namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    using DynamicData;
    using DynamicData.Binding;

    using EnsureThat;

    using FluentValidation;
    using FluentValidation.Results;

    using Evmeto.RunbookStudio.Cloud;
    using Evmeto.RunbookStudio.Common.Exceptions;
    using Evmeto.RunbookStudio.Common.Extensions;
    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.Factories;
    using Evmeto.RunbookStudio.Interfaces;
    using Evmeto.RunbookStudio.Models;
    using Evmeto.RunbookStudio.Resources;
    using Evmeto.RunbookStudio.Services;
    using Evmeto.RunbookStudio.ViewModels.Runbook;
    using Evmeto.RunbookStudio.Validators;

    using ReactiveUI;

    using Splat;

    public sealed class AddOrUpdateConnectionAssetViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// Holds the pipeline subscriptions created in the constructor and is disposed in Dispose
        /// before the base class.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<string> _connectionAssets;
        /// <summary>
        /// Source of the current field definitions; any edit to it flows through the transform
        /// pipeline into ConnectionFields.
        /// </summary>
        private readonly SourceList<ConnectionField> _connectionFields = new SourceList<ConnectionField>();
        private readonly ReadOnlyObservableCollection<ConnectionFieldViewModelBase> _connectionFieldViewModels ;
        private readonly List<ConnectionTypeAsset> _connectionTypes = new List<ConnectionTypeAsset>();
        private readonly IDiscoveryService _discoveryService;
        /// <summary>
        /// Store of field values keyed by field name with the default case-sensitive comparer;
        /// field view models are seeded from it, and DoSave assigns it to the connection.
        /// </summary>
        private readonly Dictionary<string, ConnectionFieldValue> _fieldValues = new Dictionary<string, ConnectionFieldValue>();
        private readonly ILicenseService _licenseService;
        private readonly IMessageService _messageService;
        private readonly IValidator<AddOrUpdateConnectionAssetViewModel> _validator;

        private string _connectionName;
        private ConnectionTypeAsset _connectionType;
        private string _description;
        private string _errorMessage;
        private string _licenseKey;

        public AddOrUpdateConnectionAssetViewModel(AutomationAccount automationAccount,
                                                   IAzureService azureService,
                                                   IDiscoveryService discoveryService,
                                                   ILicenseService licenseService,
                                                   IMessageService messageService,
                                                   IViewModelFactory viewModelFactory,
                                                   ConnectionAsset connection = null) : base(messageService)
        {
            _validator = new AddOrUpdateConnectionAssetValidator();

            viewModelFactory.EnsureArgIsNotNull();
            AutomationAccount = automationAccount.EnsureArgIsNotNull();
            AzureService = azureService.EnsureArgIsNotNull();
            _discoveryService = discoveryService.EnsureArgIsNotNull();
            _licenseService = licenseService.EnsureArgIsNotNull();
            _messageService = messageService.EnsureArgIsNotNull();

            Connection = connection;
            // A connection passed without an Id still counts as new, even though its name and
            // description prefill the dialog.
            IsNewConnection = connection?.Id == null;
            ConnectionName = connection?.Name;
            Description = connection?.Description;

            // Must be filled before the lookup below, which resolves the existing connection's
            // type from this list.
            _connectionTypes.AddRange(AzureService.ListAssets<ConnectionTypeAsset>(automationAccount).OrderBy(x => x.Name));

            if (connection != null)
            {
                // The type name is matched case-insensitively; if the account has no such type,
                // the constructor throws instead of opening the dialog.
                ConnectionType = _connectionTypes.FirstOrDefault(x => x.Name.Equals(connection.ConnectionType, StringComparison.OrdinalIgnoreCase))
                                 ?? throw ExceptionFactory.ConnectionTypeNotFoundException(connection.ConnectionType);
                // Values are stored before any field view model exists, so the transform set up
                // below picks them up through GetFieldValue when it emits the initial items.
                _fieldValues.AddRange(connection.FieldValues);

                _connectionFields.AddRange(ListConnectionFields());

                // Field names are registered for validation here and unregistered in
                // ConnectionTypeChanged before a new set is registered.
                AddPropertiesForValidation(_connectionFields.Items.Select(x => x.Name));
                UpdateLicenseKey();
            }

            AzureService.Connect<ConnectionAsset>(automationAccount)
                        .Transform(x => x.Name)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _connectionAssets)
                        .Subscribe()
                        .DisposeWith(_cleanUp);

            // AsObservableList materialises the transformed list once, so the two subscriptions
            // below share the same view model instances instead of each running the factory.
            var connectionFields = _connectionFields.Connect()
                                                    .Transform(x => viewModelFactory.CreateConnectionFieldViewModel(x, GetFieldValue(x.Name)))
                                                    .AsObservableList()
                                                    .DisposeWith(_cleanUp);

            connectionFields.Connect()
                            .ObserveOnMainThread()
                            .Bind(out _connectionFieldViewModels)
                            .Subscribe()
                            .DisposeWith(_cleanUp);

            // Passing false skips the initial value, so only later changes on a field view model
            // are written back through SetFieldValue.
            connectionFields.Connect()
                            .WhenPropertyChanged(x => x.Value, false)
                            .Subscribe(x => SetFieldValue(x.Sender.Name, x.Value))
                            .DisposeWith(_cleanUp);

            // Skip(1) drops the initial emission, so the type chosen in the constructor does not
            // trigger ConnectionTypeChanged and overwrite the loaded values with defaults.
            this.WhenAnyValue(x => x.ConnectionType)
                .Skip(1)
                .Subscribe(_ => ConnectionTypeChanged());
        }

        public AutomationAccount AutomationAccount { get; }
        public IAzureService AzureService { get; }
        public ConnectionAsset Connection { get; private set; }
        public ReadOnlyObservableCollection<string> ConnectionAssets => _connectionAssets;
        public ReadOnlyObservableCollection<ConnectionFieldViewModelBase> ConnectionFields => _connectionFieldViewModels;
        public string ConnectionName { get => _connectionName; set => this.RaiseAndSetIfChanged(ref _connectionName, value); }
        public ConnectionTypeAsset ConnectionType { get => _connectionType; set => this.RaiseAndSetIfChanged(ref _connectionType, value); }
        public IEnumerable<ConnectionTypeAsset> ConnectionTypes => _connectionTypes;
        public string Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }
        public string ErrorMessage { get => _errorMessage; set => this.RaiseAndSetIfChanged(ref _errorMessage, value); }
        public bool IsLicenseRequired { get; private set; }
        public bool IsModuleLoaded { get; private set; }
        public bool IsNewConnection { get; }
        public string LicenseKey { get => _licenseKey; private set => this.RaiseAndSetIfChanged(ref _licenseKey, value); }

        /// <summary>
        /// Unknown names and entries with a null value both come back as an empty string.
        /// </summary>
        public string GetFieldValue(string name)
        {
            _fieldValues.TryGetValue(name, out var value);

            return value?.Value ?? string.Empty;
        }

        /// <summary>
        /// An identical value (ordinal comparison) is ignored; otherwise the entry is replaced and
        /// a change notification is raised under the field's name, the same name registered for
        /// validation.
        /// </summary>
        private void SetFieldValue(string name, string value)
        {
            if (_fieldValues.TryGetValue(name, out var current) && current.Value.Equals(value, StringComparison.Ordinal))
            {
                return;
            }

            _fieldValues[name] = new ConnectionFieldValue(name, value);
            this.RaisePropertyChanged(name);
        }

        /// <summary>
        /// Returns true when the type has no optional encrypted fields or at least one of them has
        /// a value; for example, two such fields both empty lead to a Yes/No prompt, and only Yes
        /// lets saving continue.
        /// </summary>
        private bool CheckForOptionalPasswordFields()
        {
            var optionalPasswordFields = ConnectionType.Fields.Where(x => x.IsEncrypted && x.IsOptional).ToList();

            // Don't bother if there are no optional password fields
            if (!optionalPasswordFields.Any() || optionalPasswordFields.Any(x => _fieldValues.TryGetValue(x.Name, out var value) && value.Value.IsNotNullOrEmpty()))
            {
                return true;
            }

            return _messageService.ShowYesOrNo(CommonStrings.UndefinedPasswordWarning) == System.Windows.MessageBoxResult.Yes;
        }

        /// <summary>
        /// Order matters: values are reset to defaults before the source list is edited, because
        /// the transform reads GetFieldValue when it creates the new view models. Any values
        /// entered for the previous type are discarded.
        /// </summary>
        private void ConnectionTypeChanged()
        {
            using (_messageService.ShowBusyCursor())
            {
                RemovePropertiesForValidation(_connectionFields.Items.Select(x => x.Name));

                var connectionFields = ListConnectionFields();
                AddPropertiesForValidation(connectionFields.Select(x => x.Name));

                var updateFieldValues = connectionFields.ToDictionary(x => x.Name, x => new ConnectionFieldValue(x.Name, GetDefaultValue(x)));

                _fieldValues.Clear();
                _fieldValues.AddRange(updateFieldValues);

                _connectionFields.Edit(updater =>
                                       {
                                           updater.Clear();
                                           updater.AddRange(connectionFields);
                                       });

                UpdateLicenseKey();
            }
        }

        /// <summary>
        /// A non-empty DefaultValue on the field wins; otherwise TypeName is resolved without
        /// throwing and the string form of that type's default value is used, with an empty string
        /// when the type cannot be resolved or yields null.
        /// </summary>
        private static string GetDefaultValue(ConnectionField field)
        {
            var value = field.DefaultValue;
            if (value.IsNotNullOrEmpty())
            {
                return value;
            }

            return Type.GetType(field.TypeName, false)?.GetDefaultValue()?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// With no type selected, the result is an empty list. The LicenseKey field is excluded
        /// case-insensitively, because UpdateLicenseKey and DoSave handle it separately. The fields
        /// are taken through Copy() before being changed below.
        /// </summary>
        private IList<ConnectionField> ListConnectionFields()
        {
            if (ConnectionType == null)
            {
                return new List<ConnectionField>();
            }

            var discoveredFields = ConnectionType.Fields.Where(x => x.Name.NotEqualsIgnoreCase("LicenseKey"))
                                                 .Select(x => x.Copy())
                                                 .ToList();

            if (!_discoveryService.Modules.TryGetAzureConnectionType(ConnectionType.Name, out var moduleConnectionDetails))
            {
                return discoveredFields;
            }

            // Building this dictionary throws if the module lists two fields with the same name.
            var moduleFieldsByName = moduleConnectionDetails.ConnectionFields.ToDictionary(x => x.Name, x => x);

            foreach (var combinedField in discoveredFields)
            {
                if (moduleFieldsByName.TryGetValue(combinedField.Name, out var moduleField))
                {
                    // Matching fields get the module's allowed values appended, and their default
                    // is replaced even when the module's default is empty.
                    combinedField.Values.AddRange(moduleField.Values);
                    combinedField.DefaultValue = moduleField.DefaultValue;
                }
            }

            return discoveredFields;
        }

        /// <summary>
        /// With no type selected, no license is required and the key is cleared. Otherwise a
        /// license is required only for type names starting with "Evmeto" (case-sensitive), and the
        /// key is looked up for that type and account.
        /// </summary>
        private void UpdateLicenseKey()
        {
            var connectionType = ConnectionType?.Name;

            if (connectionType == null)
            {
                IsLicenseRequired = false;
                LicenseKey = string.Empty;
            }
            else
            {
                IsLicenseRequired = connectionType.StartsWith("Evmeto", StringComparison.Ordinal);
                IsModuleLoaded = _discoveryService.TryGetModule(connectionType, out _);

                LicenseKey = IsLicenseRequired ? _licenseService.GetModuleLicenseKey(connectionType, AutomationAccount)
                                               : string.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns null when the user declines the empty-password warning, false after showing an
        /// error on a CloudOperationException, and true once the upload completes.
        /// </summary>
        protected override async Task<bool?> DoSave()
        {
            if (!CheckForOptionalPasswordFields())
            {
                return null;
            }

            try
            {
                // An existing connection is reused, so ConnectionName is applied only when a new
                // asset is constructed here.
                Connection = Connection ?? new ConnectionAsset(ConnectionName, AutomationAccount.Id);
                Connection.ConnectionType = ConnectionType.Name;
                Connection.Description = Description;
                Connection.FieldValues = _fieldValues;
                // Values are cleaned against the selected type before the license key is added,
                // under the same name that ListConnectionFields leaves out.
                Connection.CleanFieldValues(ConnectionType);

                if (IsLicenseRequired)
                {
                    Connection.FieldValues["LicenseKey"] = new ConnectionFieldValue("LicenseKey", LicenseKey);
                }

                await AzureService.CreateOrUpdateAutomationResource(Connection);
                return true;
            }
            catch (CloudOperationException ex)
            {
                // The account is formatted through its string representation.
                var error = $"Failed to upload connection to {AutomationAccount}. Details: {ex.Message}";
                ShowError(error);
                return false;
            }
        }

        /// <summary>
        /// The validator receives the whole view model, including the field values exposed through
        /// GetFieldValue.
        /// </summary>
        protected override async Task<ValidationResult> DoValidate()
        {
            return await _validator.ValidateAsync(this);
        }

        protected override void OnValidationResultChanged()
        {
            // Guards calls that arrive before the constructor has bound the field view model
            // collection.
            if (ConnectionFields == null)
            {
                return;
            }

            // Here we convert the viewmodel's validation results for each property name into a per-element
            // validation result object
            var updateErrors = ValidationResult.Errors.Where(x => x.CustomState is string y && y.IsNotNullOrEmpty())
                                                      .GroupBy(x => x.CustomState)
                                                      .ToDictionary(x => x.Key, x => x.ToList());

            foreach (var azureField in ConnectionFields)
            {
                // Every field gets a fresh result: its own errors grouped by the CustomState name,
                // or an empty result that clears any errors it had before.
                azureField.ValidationResult = updateErrors.TryGetValue(azureField.Name, out var errors) ? new ValidationResult(errors) : new ValidationResult();
            }
        }
    }
}
