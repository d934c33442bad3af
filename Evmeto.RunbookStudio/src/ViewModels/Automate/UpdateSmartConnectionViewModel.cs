/*
 * Edits an existing smart connection inside a save dialog. The name, tenant and connection type
 * are copied and cannot be changed, and the connection type's fields become a list of field view
 * models. A DynamicData pipeline turns the source list of field definitions into view models.
 * Those view models are bound to a collection on the main thread and watched for `Value` changes,
 * and each change is written straight into the connection's `Values` dictionary. On save, the
 * modified time is stamped, the description is copied and the connection is handed to the
 * connection service. On validation, the static validator checks the whole view model and passes
 * each failure down to the field it names.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData.Kernel;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class UpdateSmartConnectionViewModel : SaveDialogWindowBase, IDialogViewModel<SmartConnection>
    {
        public UpdateSmartConnectionViewModel(SmartConnection connection, IConnectionService connectionService, IMessageService messageService, IViewModelFactory viewModelFactory) : base(messageService)
        {
            // The connection passed in is kept rather than copied. `SetFieldValue` changes its
            // `Values` as each field changes, so field edits reach the caller's object before
            // `DoSave` runs.
            _smartConnection = Ensure.Any.IsNotNull(connection, nameof(connection));

            _connectionService = EnsureArg.IsNotNull(connectionService, nameof(connectionService));

            // The factory is not stored in a field. It is only captured by the `Transform` lambda
            // below, which creates the field view models.
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Result = Optional<SmartConnection>.None;
            Name = connection.Name;
            TenantName = connection.TenantName;
            Description = connection.Description;
            ConnectionType = connection.ConnectionType;

            // An unknown connection type throws from the constructor, so the dialog cannot be
            // built without a matching type.
            ConnectionType connectionType = connectionService.GetConnectionType(ConnectionType) ?? throw ExceptionFactory.ConnectionTypeNotFoundException(ConnectionType);
            _connectionFields.AddRange(connectionType.ConnectionFields.ExcludeLicenseKey());
            // The field names are registered next to the real properties. `SetFieldValue` raises
            // `PropertyChanged` under these same names.
            AddPropertiesForValidation(_connectionFields.Items.Select(x => x.Name));

            // `Transform` builds each field view model once, seeded by `GetFieldValue`.
            // `AsObservableList` caches the results, so both subscriptions below share the same
            // instances instead of each `Connect` running the transform again.
            IObservableList<ConnectionFieldViewModelBase> connectionFieldList = _connectionFields
                .Connect()
                .Transform(x => viewModelFactory.CreateConnectionFieldViewModel(x, GetFieldValue(x.Name)))
                .AsObservableList()
                .DisposeWith(_cleanUp);

            // With a reset threshold of 25, a change set larger than 25 items refreshes the bound
            // collection as a reset instead of as separate item notifications.
            connectionFieldList
                .Connect()
                .ObserveOnMainThread()
                .Bind(out _connectionFieldViewModels, 25)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // `WhenPropertyChanged` also reports each field's current value on subscribe. As a
            // result, `SetFieldValue` runs once per field at startup and adds an empty-string
            // entry for any field that had no stored value.
            connectionFieldList
                .Connect()
                .WhenPropertyChanged(x => x.Value)
                .Subscribe(x => SetFieldValue(x.Sender.Name, x.Value))
                .DisposeWith(_cleanUp);
        }

        public ReadOnlyObservableCollection<ConnectionFieldViewModelBase> ConnectionFields => _connectionFieldViewModels;

        public string ConnectionType { get; }

        public string? Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public string Name { get; }

        public string? TenantName { get; }

        /// <summary>
        /// A field with no stored entry is shown as an empty string.
        /// </summary>
        public string GetFieldValue(string name)
        {
            return _smartConnection.Values.TryGetValue(name, out ConnectionFieldValue? connectionValue) ? connectionValue.Value : string.Empty;
        }

        public void SetFieldValue(string name, string value)
        {
            // The change notification uses the field name, which is not a declared property, so
            // validation keyed on that name can react.
            this.RaisePropertyChanged(name);

            // An existing entry is updated in place. Otherwise a new entry is stored under the
            // field name.
            if (_smartConnection.Values.TryGetValue(name, out ConnectionFieldValue? connectionValue))
            {
                connectionValue.Value = value;
            }
            else
            {
                connectionValue = new ConnectionFieldValue(name, value);
                _smartConnection.Values[name] = connectionValue;
            }
        }

        public Optional<SmartConnection> Result { get; private set; }

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The save completes synchronously and always reports true. `Result` is set only here, so
        /// `None` means the dialog was not saved.
        /// </summary>
        protected override Task<bool?> DoSave()
        {
            _smartConnection.LastModifiedTime = DateTimeOffset.UtcNow;
            _smartConnection.Description = Description;
            _connectionService.AddOrUpdate(_smartConnection);

            Result = Optional.Some(_smartConnection);

            return Task.FromResult<bool?>(true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        protected override void OnValidationResultChanged()
        {
            // `ConnectionFields` stays null until the constructor's `Bind` call assigns it, so a
            // call before that point does nothing.
            if (ConnectionFields is null)
            {
                return;
            }

            // Only failures whose `CustomState` is a non-empty string are routed to fields,
            // grouped by that string. For example, two failures tagged "Password" both go to the
            // field named "Password", and untagged failures stay at dialog level.
            Dictionary<object, List<ValidationFailure>> errorsByPropertyName = ValidationResult.Errors
                .Where(x => x.CustomState is string state && state.IsNotNullOrEmpty())
                .GroupBy(x => x.CustomState)
                .ToDictionary(x => x.Key, x => x.ToList());

            foreach (ConnectionFieldViewModelBase connectionField in ConnectionFields)
            {
                // Every field is reassigned on each pass, so a field with no failures gets an
                // empty, valid result and older errors are cleared.
                connectionField.ValidationResult = errorsByPropertyName.TryGetValue(connectionField.Name, out List<ValidationFailure>? errors)
                    ? new ValidationResult(errors)
                    : new ValidationResult();
            }
        }

        /// <summary>
        /// One validator instance is shared by all instances of this view model.
        /// </summary>
        private static readonly IValidator<UpdateSmartConnectionViewModel> Validator = new UpdateSmartConnectionValidator();

        private readonly ReadOnlyObservableCollection<ConnectionFieldViewModelBase> _connectionFieldViewModels;
        private readonly SourceList<ConnectionField> _connectionFields = new();
        private readonly SmartConnection _smartConnection;
        private readonly IConnectionService _connectionService;
        private readonly CompositeDisposable _cleanUp = new();
        private string? _description;
    }
}
