/*
 * Builds a smart connection from a chosen connection type, tenant, name, description and per-field
 * values, then stores it through the connection service. The constructor wires reactive pipelines.
 * A sorted tenant list chooses the default tenant. The field definitions in _connectionFields
 * become field view models whose edits are written back into _fieldValues. Name and tenant drive a
 * uniqueness check, and a change of connection type rebuilds both the values and the field list.
 * DoSave copies every stored value into the new connection, and validation errors are routed to
 * individual fields by field name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;

using EnsureThat;

using FluentValidation;
using FluentValidation.Results;

using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;

using ReactiveUI;

using static Evmeto.RunbookStudio.Extensions.ConnectionFieldExtensions;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class AddSmartConnectionViewModel : SaveDialogWindowBase, IDialogViewModel<SmartConnection>
    {
        private readonly ReadOnlyObservableCollection<ConnectionFieldViewModelBase> _connectionFieldViewModels;
        /// <summary>
        /// Keyed by field name. It holds values for every field of the current type, including
        /// fields filtered out of the visible list, and all of them are saved.
        /// </summary>
        private readonly Dictionary<string, ConnectionFieldValue> _fieldValues;
        private readonly ReadOnlyObservableCollection<Tenant> _tenants;
        private readonly IConnectionService _connectionService;
        private readonly List<ConnectionType> _connectionTypes;
        private readonly ITenantService _tenantService;
        private ConnectionType _connectionType;
        private string _description;
        private bool _isNameUnique;
        private Tenant _tenant;
        private string _name;

        public AddSmartConnectionViewModel(ConnectionType connectionType,
                                           IConnectionService connectionService,
                                           IMessageService messageService,
                                           ITenantService tenantService,
                                           IViewModelFactory viewModelFactory)
            : this(connectionService, messageService, tenantService, viewModelFactory)
        {
            // The type-change subscription skips only its initial null emission, so this
            // assignment reaches ResetConnectionFields and populates the fields for the fixed
            // type.
            ConnectionType = connectionType;
            CanChangeConnectionType = false;
        }
        private readonly SourceList<ConnectionField> _connectionFields = new SourceList<ConnectionField>();
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public AddSmartConnectionViewModel(IConnectionService connectionService,
                                           IMessageService messageService,
                                           ITenantService tenantService,
                                           IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            _tenantService = Ensure.Any.IsNotNull(tenantService, nameof(tenantService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _connectionService = EnsureArg.IsNotNull(connectionService, nameof(connectionService));
            CanChangeConnectionType = true;
            Result = Optional<SmartConnection>.None;

            // On every change to the tenant list, Tenant is reset to the active tenant or, failing
            // that, the first by name. If the list is empty and there is no active tenant, it
            // becomes null.
            _tenantService
                .Connect()
                .Sort(SortExpressionComparer<Tenant>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _tenants)
                .ToCollection()
                .Subscribe(x => Tenant = _tenantService.ActiveTenant ?? x.FirstOrDefault())
                .DisposeWith(_cleanUp);

            _fieldValues = new Dictionary<string, ConnectionFieldValue>();

            _connectionTypes = connectionService
                .ListConnectionTypes()
                .OrderBy(x => x.ConnectionTypeName)
                .ToList();

            // Each view model reads its starting value from _fieldValues when it is created, so
            // values must be stored before fields are added. DisposeMany disposes view models that
            // are removed.
            var fieldViewModels = _connectionFields
                .Connect()
                .Transform(x => viewModelFactory.CreateConnectionFieldViewModel(x, GetFieldValue(x.Name)), transformOnRefresh: false)
                .DisposeMany()
                .AsObservableList()
                .DisposeWith(_cleanUp);

            fieldViewModels
                .Connect()
                .ObserveOnMainThread()
                .Bind(out _connectionFieldViewModels)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Copies edits back into _fieldValues. Skipping the initial value keeps view model
            // creation from rewriting values that were just stored.
            fieldViewModels
                .Connect()
                .WhenPropertyChanged(x => x.Value, notifyOnInitialValue: false)
                .Subscribe(x => SetFieldValue(x.Sender.Name, x.Value))
                .DisposeWith(_cleanUp);

            // An empty name is filtered out, so IsNameUnique keeps its previous value. A null
            // tenant is checked as an empty tenant name. StartWith(true) treats the name as unique
            // before any check has run.
            this.WhenAnyValue(x => x.Name, x => x.Tenant)
                .ThrottleUserInput()
                .Where(x => !string.IsNullOrEmpty(x.Item1))
                .Select(x => !connectionService.TryGetSmartConnection(x.Item1, x.Item2?.Name ?? string.Empty, out _))
                .StartWith(true)
                .BindTo(this, x => x.IsNameUnique);

            // Skip(1) drops the null value emitted at subscription, so the fields are only rebuilt
            // on a real assignment.
            this
                .WhenAnyValue(x => x.ConnectionType)
                .Skip(1)
                .WhereNotNull()
                .Subscribe(_ => ResetConnectionFields());
        }

        public bool CanChangeConnectionType { get; }

        public ReadOnlyCollection<Tenant> Tenants => _tenants;

        public Tenant Tenant
        {
            get => _tenant;
            set => this.RaiseAndSetIfChanged(ref _tenant, value);
        }

        public ReadOnlyObservableCollection<ConnectionFieldViewModelBase> ConnectionFields => _connectionFieldViewModels;

        public ConnectionType ConnectionType
        {
            get => _connectionType;
            set => this.RaiseAndSetIfChanged(ref _connectionType, value);
        }

        public IEnumerable<ConnectionType> ConnectionTypes => _connectionTypes;

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool IsNameUnique
        {
            get => _isNameUnique;
            set => this.RaiseAndSetIfChanged(ref _isNameUnique, value);
        }

        public string Name
        {
            get => _name;
            // Stores the trimmed text, so "  prod " becomes "prod". A null value stays null.
            set => this.RaiseAndSetIfChanged(ref _name, value?.Trim());
        }

        [NotValidated]
        public Optional<SmartConnection> Result
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns an empty string for a name with no stored value.
        /// </summary>
        public string GetFieldValue(string name)
        {
            return _fieldValues.TryGetValue(name, out var fieldValue) ? fieldValue.Value : string.Empty;
        }

        /// <summary>
        /// An existing entry is updated in place so the same ConnectionFieldValue instance is kept.
        /// The change notification uses the field name, matching the names registered for
        /// validation in ResetConnectionFields.
        /// </summary>
        public void SetFieldValue(string name, string value)
        {
            if (_fieldValues.TryGetValue(name, out var fieldValue))
            {
                fieldValue.Value = value;
            }
            else
            {
                fieldValue = new ConnectionFieldValue(name, value);
                _fieldValues[name] = fieldValue;
            }

            this.RaisePropertyChanged(name);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();

            base.Dispose(disposing);
        }

        protected override Task<bool?> DoSave()
        {
            var utcNow = DateTimeOffset.UtcNow;
            // CreationTime and LastModifiedTime share one timestamp. A null tenant leaves both
            // tenant properties null.
            var smartConnection = new SmartConnection
            {
                Name = Name,
                Description = Description,
                ConnectionType = ConnectionType.ConnectionTypeName,
                Module = ConnectionType.IntegrationModuleName,
                CreationTime = utcNow,
                LastModifiedTime = utcNow,
                TenantName = Tenant?.Name,
                TenantId = Tenant?.DirectoryId,
            };

            // Adds all stored values, including those of fields not shown in ConnectionFields.
            smartConnection.Values.AddRange(_fieldValues);

            _connectionService.AddOrUpdate(smartConnection);

            Result = smartConnection;

            // Completes synchronously with true to report a successful save.
            return Task.FromResult((bool?)true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        protected override void OnValidationResultChanged()
        {
            // Returns early while the field collection is not yet bound.
            if (ConnectionFields == null)
            {
                return;
            }

            // Only errors whose CustomState is a non-empty string are routed, grouped by that
            // string as the field name. Other errors stay on the dialog-level result.
            var validationErrors = ValidationResult.Errors.Where(x => x.CustomState is string { } name && name.IsNotNullOrEmpty())
                                             .GroupBy(x => x.CustomState)
                                             .ToDictionary(x => x.Key, x => x.ToList());

            foreach (var field in ConnectionFields)
            {
                // A field without errors gets an empty result, which clears errors left over from
                // an earlier validation.
                field.ValidationResult = validationErrors.TryGetValue(field.Name, out var errors)
                    ? new ValidationResult(errors)
                    : new ValidationResult();
            }
        }

        private void ResetConnectionFields()
        {
            // Deregisters the previous type's field names before the list is replaced, while
            // _connectionFields still holds them.
            RemovePropertiesForValidation(_connectionFields.Items.Select(x => x.Name));

            var connectionFields = ConnectionType.ConnectionFields.ExcludeLicenseKey().ToList();

            AddPropertiesForValidation(connectionFields.Select(x => x.Name));

            // Values are rebuilt for every field of the type before the list edit below. The
            // Transform pipeline reads them through GetFieldValue as it creates each view model.
            _fieldValues.Clear();

            foreach (var field in ConnectionType.ConnectionFields)
            {
                var value = GetValue(field);
                var fieldValue = new ConnectionFieldValue(field.Name, value);
                _fieldValues[field.Name] = fieldValue;
            }

            // Clear and AddRange run in one Edit, so subscribers receive a single change set for
            // the swap.
            _connectionFields.Edit(updater =>
            {
                updater.Clear();
                updater.AddRange(connectionFields);
            });
        }

        /// <summary>
        /// A single validator instance is shared by all dialogs.
        /// </summary>
        private static readonly IValidator<AddSmartConnectionViewModel> Validator = new AddSmartConnectionValidator();

        internal static string GetValue(ConnectionField field)
        {
            // A non-empty declared default takes priority over any default derived from the type.
            var defaultValue = field.DefaultValue;
            if (defaultValue.IsNotNullOrEmpty())
            {
                return defaultValue;
            }

            // Type.GetType with false returns null instead of throwing. An unresolvable type name,
            // or a null default, therefore ends as an empty string.
            return Type.GetType(field.TypeName, false)?.GetDefaultValue()?.ToString() ?? string.Empty;
        }
    }
}
