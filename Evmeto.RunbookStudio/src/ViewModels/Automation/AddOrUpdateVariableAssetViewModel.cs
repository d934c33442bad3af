/*
 * Backs a dialog for creating or editing a variable asset, holding its value as an object together
 * with the CLR type chosen for it. The constructor seeds the properties from an existing variable,
 * inferring the type from its stored JSON value. It also wires two reactive pipelines: changing
 * the type resets the value to a default for that type, and for new variables each non-empty name
 * is checked for uniqueness. Saving converts the value to the selected type, serialises it to JSON
 * and uploads the variable, and a cloud failure is reported through ShowError and yields false.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;

using EnsureThat;

using FluentValidation;
using FluentValidation.Results;

using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;

using ReactiveUI;

using Type = System.Type;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AddOrUpdateVariableAssetViewModel : SaveDialogWindowBase
    {
        private static readonly IValidator<AddOrUpdateVariableAssetViewModel> Validator = new AddOrUpdateVariableAssetValidator();

        private readonly AutomationAccount _automationAccount;
        private readonly IAzureService _azureService;

        private Type _dataType;
        private string _description;
        private bool _isEncrypted;
        private bool _isNameUnique;
        private object _value;
        private string _variableName;

        public AddOrUpdateVariableAssetViewModel(
            AutomationAccount automationAccount,
            IAzureService azureService,
            IMessageService messagService,
            VariableAsset variable = null)
            : base(messagService)
        {
            _automationAccount = EnsureArg.IsNotNull(automationAccount, nameof(automationAccount));
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

            using (SuppressChangeNotifications())
            {
                Variable = variable;
                VariableName = Variable?.Name;
                Description = Variable?.Description;
                IsEncrypted = Variable?.IsEncrypted ?? false;
                // Encrypted variables start with a null value; only unencrypted ones have their
                // stored JSON parsed into Value.
                Value = (Variable?.IsEncrypted ?? false) ? null : Variable?.Value?.FromJsonString();
                // A new variable defaults to string; an existing one takes its type from
                // GetDataType.
                DataType = Variable is null ? typeof(string) : GetDataType(variable);
            }

            // WhenAnyValue emits the current type on subscription, and Skip(1) drops that
            // emission. The value loaded above therefore survives, and only later type changes
            // reset it.
            this.WhenAnyValue(x => x.DataType)
                .Skip(1)
                .Subscribe(_ => ResetValue());

            // Emits true first, then one uniqueness result per non-empty name, and only while
            // creating a new variable; otherwise the flag keeps its last value.
            this.WhenAnyValue(x => x.VariableName)
                .Where(x => variable == null && x.IsNotNullOrEmpty())
                .Select(x => _azureService.IsResourceNameUnique<VariableAsset>(automationAccount, x))
                .StartWith(true)
                .BindTo(this, x => x.IsNameUnique);
        }

        public Type DataType
        {
            get => _dataType;
            set => this.RaiseAndSetIfChanged(ref _dataType, value);
        }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool IsEncrypted
        {
            get => _isEncrypted;
            set => this.RaiseAndSetIfChanged(ref _isEncrypted, value);
        }

        public bool IsNameUnique
        {
            get => _isNameUnique;
            private set => this.RaiseAndSetIfChanged(ref _isNameUnique, value);
        }

        public object Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public VariableAsset Variable { get; private set; }

        public string VariableName
        {
            get => _variableName;
            set => this.RaiseAndSetIfChanged(ref _variableName, value);
        }

        protected override async Task<bool?> DoSave()
        {
            try
            {
                // The asset is created once and reused if a failed upload is retried. VariableName
                // is applied only when the asset is new.
                Variable = Variable ?? new VariableAsset(VariableName, _automationAccount.Id);
                Variable.Description = Description;
                Variable.IsEncrypted = IsEncrypted;
                Variable.Value = GetJsonValue();

                await _azureService.CreateOrUpdateAutomationResource(Variable);

                return true;
            }
            catch (CloudOperationException ex)
            {
                string message = $"Failed to upload variable to {_automationAccount}. Details: {ex.Message}";
                ShowError(message);

                return false;
            }
        }

        protected override Task<ValidationResult> DoValidate()
        {
            return Validator.ValidateAsync(this);
        }

        /// <summary>
        /// Conversion uses the invariant culture, so number and date handling does not depend on
        /// the user's locale. For example, the boxed int 0 set by ResetValue becomes a long 0 when
        /// DataType is long. With no type, the stored value is null.
        /// </summary>
        private string GetJsonValue()
        {
            return DataType is null
                       ? null
                       : Convert.ChangeType(Value, DataType, CultureInfo.InvariantCulture).ToJsonValue();
        }

        /// <summary>
        /// Encrypted variables are always treated as strings. Otherwise the type comes from parsing
        /// the stored JSON: null when parsing yields null, otherwise the runtime type of the parsed
        /// value, such as int for a parsed int.
        /// </summary>
        private static Type GetDataType(VariableAsset variableAsset)
        {
            if (variableAsset?.IsEncrypted == true)
            {
                return typeof(string);
            }

            switch (variableAsset?.Value?.FromJsonString())
            {
                case null:
                    return null;
                case int _:
                    return typeof(int);
                default:
                    return variableAsset.Value.FromJsonString().GetType();
            }
        }

        /// <summary>
        /// Defaults per type: DateTime gets today's UTC date with no time part, bool gets false,
        /// int and long both get a boxed int 0, and any other type gets null.
        /// </summary>
        private void ResetValue()
        {
            if (DataType == typeof(DateTime))
            {
                Value = DateTime.UtcNow.Date;
            }
            else if (DataType == typeof(bool))
            {
                Value = false;
            }
            else if (DataType == typeof(int) || DataType == typeof(long))
            {
                Value = 0;
            }
            else
            {
                Value = null;
            }
        }
    }
}
