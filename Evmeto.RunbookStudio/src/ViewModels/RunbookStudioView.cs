/*
 * Base for view models that validate their own properties while the user edits them. At
 * construction it uses reflection to collect the public settable properties of the runtime type
 * and of its Evmeto-namespace bases. Each change to one of these marks that property as enabled.
 * After a 100 ms quiet period the subclass's ValidateAsync runs, and ValidationResult is set to
 * the errors for enabled properties only. ResetValidation and EnableAllProperties change which
 * properties count, and ValidateAllProperties validates everything at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class RunbookStudioView : ViewModelBase, IHasValidationResult
    {
        /// <summary>
        /// Used as a set of property names whose errors get reported; the stored values are only
        /// ever true.
        /// </summary>
        private readonly Dictionary<string, bool> _enabledProperties = new Dictionary<string, bool>();
        private readonly Dictionary<string, System.Reflection.PropertyInfo> _validatedProperies;
        protected static readonly ValidationResult NoErrors = new ValidationResult();
        
        private ValidationResult _validationResult;

        protected RunbookStudioView(IMessageService messageService) : base(messageService)
        {
            _validatedProperies = GetValidatedProperties(GetType()).ToDictionary(x => x.Name, x => x);

            // Throttle collapses a burst of edits into one validation: three keystrokes within 100
            // ms each mark their property enabled but validate once, after the last. StartWith
            // makes the initial result NoErrors.
            Changed
                .Where(x => _validatedProperies.ContainsKey(x.PropertyName))
                .Do(x => _enabledProperties[x.PropertyName] = true)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                .SelectMany(async _ => await ValidateEnabledPropertiesAsync())
                .StartWith(NoErrors)
                .BindTo(this, x => x.ValidationResult);
        }

        /// <summary>
        /// It is marked NotValidated and has only a protected setter, which GetSetMethod does not
        /// return, so assigning the result never triggers another validation.
        /// </summary>
        [NotValidated]
        public ValidationResult ValidationResult
        {
            get => _validationResult;
            protected set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void EnableAllProperties()
        {
            foreach (var property in _validatedProperies)
            {
                _enabledProperties[property.Key] = true;
            }
        }

        /// <summary>
        /// After this call, the next automatic validation reports only properties that change
        /// again.
        /// </summary>
        public void ResetValidation()
        {
            _enabledProperties.Clear();
            ValidationResult = NoErrors;
        }

        public async Task<ValidationResult> ValidateAllProperties()
        {
            EnableAllProperties();
            // Assigns the unfiltered result of ValidateAsync.
            return ValidationResult = await ValidateAsync();
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The default reports no errors; subclasses supply the actual rules.
        /// </summary>
        protected virtual Task<ValidationResult> ValidateAsync()
        {
            return Task.FromResult(NoErrors);
        }

        private static IEnumerable<System.Reflection.PropertyInfo> GetValidatedProperties(Type type)
        {
            EnsureThat.Ensure.Any.IsNotNull(type, nameof(type));

            // Walks up the type chain only while the namespace starts with "Evmeto", so
            // ReactiveObject and other library bases contribute no properties.
            while (type?.Namespace?.StartsWith("Evmeto", StringComparison.Ordinal) ?? false)
            {
                var settableProperties = type
                    .GetProperties(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public |
                                   System.Reflection.BindingFlags.Instance)
                    .Where(x => x.GetSetMethod() != null)
                    .Where(x => x.GetAttribute<NotValidatedAttribute>() == null);

                foreach (var property in settableProperties)
                {
                    yield return property;
                }

                type = type.BaseType;
            }
        }

        private async Task<ValidationResult> ValidateEnabledPropertiesAsync()
        {
            var result = await ValidateAsync();
            return ValidationResult = result.ForProperties(_enabledProperties.Keys);
        }
    }
}
