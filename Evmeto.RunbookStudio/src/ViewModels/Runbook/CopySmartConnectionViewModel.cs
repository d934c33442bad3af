/*
 * Copies an existing smart connection into a new one and lets the user edit it in a dialog before
 * saving it through the connection service. The connection type's field definitions, minus the
 * license key, go into a source list that is turned into field view models. Edits to their values
 * flow back into the copy's Values dictionary through SetFieldValue. Tenants are streamed, sorted
 * by name and bound for selection, and name and tenant changes are throttled and checked for
 * uniqueness. DoSave writes the edited properties onto the copy and exposes it as Result, while
 * validation failures are routed to field view models by their CustomState.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class CopySmartConnectionViewModel : SaveDialogWindowBase, IDialogViewModel<SmartConnection>
    {
        private readonly ReadOnlyObservableCollection<ConnectionFieldViewModelBase> _connectionFieldViewModels;
        private readonly ReadOnlyObservableCollection<Tenant> _tenants;
        private readonly SourceList<ConnectionField> _connectionFields = new SourceList<ConnectionField>();
        private readonly IConnectionService _connectionService;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly SmartConnection _smartConnection;

        private Tenant _tenant;
        private string _description;
        private bool _isNameUnique;
        private string _name;

        private static readonly IValidator<CopySmartConnectionViewModel> Validator = new CopySmartConnectionValidator();

        public CopySmartConnectionViewModel(SmartConnection connection, IConnectionService connectionService, IMessageService messageService, ITenantService tenantService, IViewModelFactory viewModelFactory) : base(messageService)
        {
            // The copy starts from the source connection's data but gets a new Guid, an empty name
            // and no timestamps, so the user must supply a name and the copy has its own identity.
            _smartConnection = new SmartConnection(Ensure.Any.IsNotNull(connection, nameof(connection)))
            {
                Name = string.Empty,
                Id = Guid.NewGuid(),
                CreationTime = null,
                LastModifiedTime = null
            };

            _connectionService = EnsureArg.IsNotNull(connectionService, nameof(connectionService));
            Ensure.Any.IsNotNull(tenantService, nameof(tenantService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Description = connection.Description;
            ConnectionType = connection.ConnectionType;

            Result = Optional<SmartConnection>.None;

            // The field list depends on the connection type, so an unknown type stops construction
            // with an exception.
            var connectionType =
                connectionService.GetConnectionType(ConnectionType) ?? throw
                    ExceptionFactory.ConnectionTypeNotFoundException(ConnectionType);

            _connectionFields.AddRange(connectionType.ConnectionFields.ExcludeLicenseKey());

            AddPropertiesForValidation(_connectionFields.Items.Select(x => x.Name));

            // Each field view model starts with the value stored under the field's name in the
            // copy, or an empty string when there is none (see GetFieldValue).
            var fieldViewModels = _connectionFields.Connect()
               .Transform(x => viewModelFactory.CreateConnectionFieldViewModel(x, GetFieldValue(x.Name))).AsObservableList().DisposeWith(_cleanUp);

            // Binding happens on the main thread, so the collection the UI reads is only changed
            // there.
            fieldViewModels.Connect()
                .ObserveOnMainThread()
                .Bind(out _connectionFieldViewModels)
                .Subscribe().DisposeWith(_cleanUp);

            // Any change to a field view model's Value is written back into the copy under that
            // field's name.
            fieldViewModels.Connect().WhenPropertyChanged(x => x.Value)
                .Subscribe(x => SetFieldValue(x.Sender.Name, x.Value)).DisposeWith(_cleanUp);

            tenantService
                .Connect()
                .Sort(SortExpressionComparer<Tenant>.Ascending(x => x.Name), SortOptimisations.None)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _tenants)
                .ToCollection()
                .Subscribe(x => {
                    // This runs on every change to the tenant list and reassigns Tenant each time.
                    // It picks the source connection's tenant when it is found by name, otherwise
                    // the first tenant in name order, or null when the list is empty.
                    if (!string.IsNullOrEmpty(connection.TenantName))
                    {
                        if (tenantService.TryFindByName(connection.TenantName, out var tenant))
                        {
                            Tenant = tenant;
                            return;
                        }
                    }

                    Tenant = x.FirstOrDefault();
                })
                .DisposeWith(_cleanUp);

            // Empty names are filtered out, so IsNameUnique keeps its last value while the name is
            // blank. StartWith(true) keeps the dialog from showing a clash before any input. A
            // null tenant is checked with an empty tenant name. For example, the name "X" with
            // tenant "A" becomes false if the service already has a connection "X" for "A".
            this.WhenAnyValue(x => x.Name, x => x.Tenant)
                .ThrottleUserInput()
                .Where(x => !string.IsNullOrEmpty(x.Item1))
                .Select(x => !connectionService.TryGetSmartConnection(x.Item1, x.Item2?.Name ?? string.Empty, out var _))
                .StartWith(true)
                .BindTo(this, x => x.IsNameUnique);
        }

        public ReadOnlyObservableCollection<ConnectionFieldViewModelBase> ConnectionFields => _connectionFieldViewModels;
        public string ConnectionType { get; }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public Tenant Tenant
        {
            get => _tenant;
            set => this.RaiseAndSetIfChanged(ref _tenant, value);
        }

        public ReadOnlyCollection<Tenant> Tenants => _tenants;

        public bool IsNameUnique
        {
            get => _isNameUnique;
            set => this.RaiseAndSetIfChanged(ref _isNameUnique, value);
        }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public Optional<SmartConnection> Result { get; private set; }

        /// <summary>
        /// Returns an empty string rather than null when the copy has no value for the field.
        /// </summary>
        public string GetFieldValue(string name)
        {
            if (!_smartConnection.Values.TryGetValue(name, out var value))
            {
                return string.Empty;
            }

            return value.Value;
        }

        /// <summary>
        /// Updates the existing value object in place, or adds a new one when the field has no
        /// value yet. The change is raised under the field's own name, which matches the names
        /// registered with AddPropertiesForValidation.
        /// </summary>
        public void SetFieldValue(string name, string value)
        {
            if (_smartConnection.Values.TryGetValue(name, out var field))
            {
                field.Value = value;
            }
            else
            {
                field = new ConnectionFieldValue(name, value);
                _smartConnection.Values[name] = field;
            }

            this.RaisePropertyChanged(name);
        }

        /// <summary>
        /// Disposing the composite ends the field, binding and tenant subscriptions before the base
        /// cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes the dialog state onto the copy and stamps the modification time in UTC. It then
        /// stores the copy through the service and sets Result so the caller receives the new
        /// connection. It completes synchronously with true.
        /// </summary>
        protected override Task<bool?> DoSave()
        {
            _smartConnection.Name = Name;
            _smartConnection.TenantName = Tenant.Name;
            _smartConnection.TenantId = Tenant.DirectoryId;
            _smartConnection.LastModifiedTime = DateTimeOffset.UtcNow;
            _smartConnection.Description = Description;

            _connectionService.AddOrUpdate(_smartConnection);
            Result = Optional<SmartConnection>.Create(_smartConnection);

            return Task.FromResult<bool?>(true);
        }

        protected override async Task<FluentValidation.Results.ValidationResult> DoValidate() { return await Validator.ValidateAsync(this); }

        /// <summary>
        /// ConnectionFields is null until the binding in the constructor has run, so earlier calls
        /// do nothing.
        /// </summary>
        protected override void OnValidationResultChanged()
        {
            if (ConnectionFields == null)
            {
                return;
            }

            // Only failures whose CustomState is a non-empty string are kept, grouped by that
            // string, which is expected to be a field name.
            var lookup =
                ValidationResult.Errors.Where(x => x.CustomState is string value && value.IsNotNullOrEmpty()).GroupBy(x => x.CustomState).ToDictionary(x => x.Key, x => x.ToList());

            foreach (var viewModel in ConnectionFields)
            {
                // A field with no matching failures gets an empty, valid result, which clears any
                // errors left from an earlier validation.
                viewModel.ValidationResult = lookup.TryGetValue(viewModel.Name, out var failures) ? new FluentValidation.Results.ValidationResult(failures) : new FluentValidation.Results.ValidationResult();
            }
        }
    }
}
