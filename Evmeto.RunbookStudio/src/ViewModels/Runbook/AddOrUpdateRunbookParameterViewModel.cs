/*
 * Drives the dialog that creates a runbook parameter or edits an existing one. The constructor
 * either gives the parameter a fresh id or loads the existing parameter's fields, with change
 * notifications suppressed while it does so. Reactive rules then reset the default value when the
 * required flag or the type changes. Validation runs through a shared static validator. Saving
 * builds a new RunbookParameter and passes it to the runbook's AddOrUpdate.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation.Results;
using FluentValidation;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class AddOrUpdateRunbookParameterViewModel : SaveDialogWindowBase, IAddOrUpdateRunbookParameterViewModel
    {
        /// <summary>
        /// One validator instance is shared by every dialog, because it is static.
        /// </summary>
        private static readonly AddOrUpdateRunbookParameterValidator Validator = new AddOrUpdateRunbookParameterValidator();
        private object _defaultValue;
        private string _description;
        private bool _isDefaultValueUsed;
        private bool _isRequired;
        private string _parameterName;
        private Type _parameterType;
        private RunbookParameter _runbookParameter;

        public AddOrUpdateRunbookParameterViewModel(IGraphicalRunbookViewModel runbook,
            IMessageService messagService,
            RunbookParameter runbookParameter = null) : base(messagService)
        {
            Runbook = runbook.EnsureArg(nameof(runbook)).IsNotNull().Value;

            // The initial assignments are made without raising notifications, so loading a
            // parameter does not look like a user edit.
            using (SuppressChangeNotifications())
            {
                if (runbookParameter == null)
                {
                    // The "D" format gives the 36-character form: 32 hex digits in
                    // hyphen-separated groups.
                    Id = Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture);
                    ParameterType = typeof(string);
                    IsNew = true;
                }
                else
                {
                    Id = runbookParameter.Id;
                    ParameterName = runbookParameter.Name;
                    Description = runbookParameter.Description;
                    // With throwOnError false, a type name that cannot be resolved yields null,
                    // and the parameter then falls back to string.
                    ParameterType = Type.GetType(runbookParameter.TypeName, false, false) ?? typeof(string);
                    IsRequired = runbookParameter.IsRequired;
                    // A stored default that is not null is taken to mean that a default value is
                    // used.
                    IsDefaultValueUsed = runbookParameter.DefaultValue != null;
                    DefaultValue = runbookParameter.DefaultValue;
                }
            }

            // Skip(1) drops the emission made at subscription time, so a loaded DefaultValue
            // survives opening the dialog. Later changes replace it. For example, switching the
            // type to int while not required sets DefaultValue to 0.
            this.WhenAnyValue(x => x.IsRequired, x => x.ParameterType, (x, y) => GetDefaultDefaultValue())
                .Skip(1)
                .BindTo(this, x => x.DefaultValue);

            // Any later change of type clears the "use default" flag, so a default from the old
            // type is not kept by accident.
            this.WhenAnyValue(x => x.ParameterType)
                .Skip(1)
                .Subscribe(_ => IsDefaultValueUsed = false);
        }
        
        /// <summary>
        /// The parameter's own entry is excluded by Id first, so renaming only conflicts with other
        /// parameters. Names compare case-insensitively: "Path" against an existing "path" gives
        /// false.
        /// </summary>
        public bool IsNameUnique => !Parameters.ExceptWhere(x => x.Id.Equals(Id, StringComparison.OrdinalIgnoreCase))
            .Any(x => x.Name.Equals(ParameterName, StringComparison.OrdinalIgnoreCase));

        public IGraphicalRunbookViewModel Runbook { get; }

        public bool IsNew { get; }

        public string Id { get; }

        public object DefaultValue
        {
            get { return _defaultValue; }
            set { this.RaiseAndSetIfChanged(ref _defaultValue, value); }
        }

        public string Description
        {
            get { return _description; }
            set { this.RaiseAndSetIfChanged(ref _description, value); }
        }

        public bool IsDefaultValueUsed
        {
            get { return _isDefaultValueUsed; }
            set { this.RaiseAndSetIfChanged(ref _isDefaultValueUsed, value); }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set { this.RaiseAndSetIfChanged(ref _isRequired, value); }
        }

        public string ParameterName
        {
            get { return _parameterName; }
            set { this.RaiseAndSetIfChanged(ref _parameterName, value); }
        }

        public Type ParameterType
        {
            get { return _parameterType; }
            // Assigning null keeps the current type.
            set { this.RaiseAndSetIfChanged(ref _parameterType, value ?? ParameterType); }
        }

        public IEnumerable<RunbookParameter> Parameters => Runbook.Parameters.Items;

        public RunbookParameter RunbookParameter => _runbookParameter;

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        /// <summary>
        /// The default is only converted to ParameterType when IsDefaultValueUsed is set; otherwise
        /// the saved DefaultValue is null. The dialog result is always true.
        /// </summary>
        protected override Task<bool?> DoSave()
        {
            _runbookParameter = new RunbookParameter(Id)
            {
                Name = ParameterName,
                Description = Description,
                TypeName = ParameterType.FullName,
                IsRequired = IsRequired,
                DefaultValue = IsDefaultValueUsed ? DefaultValue?.ChangeTypeTo(ParameterType, true) : null
            };

            Runbook.AddOrUpdate(RunbookParameter);

            return Task.FromResult<bool?>(true);
        }

        /// <summary>
        /// A required parameter gets no default. Otherwise bool gets false, int gets 0, and every
        /// other type gets null.
        /// </summary>
        private object GetDefaultDefaultValue()
        {
            if (IsRequired)
            {
                return null;
            }

            if (ParameterType == typeof(bool))
            {
                return false;
            }

            if (ParameterType == typeof(int))
            {
                return 0;
            }

            return null;
        }
    }
}
