/*
 * Base for dialogs that validate their input and then save it. Each tracked public property is
 * marked once it changes. Each such change, throttled to 250 ms, runs DoValidate and keeps only
 * the errors for marked properties, so fields the user has not touched show no errors.
 * SaveAndClose is enabled only while ValidationResult is valid. It marks every tracked property,
 * validates again, and if the result is valid calls DoSave and stores its result in DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EnsureThat;
using ReactiveUI;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Validators;
using System.Reflection;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class SaveDialogWindowBase
        : ViewModelBase, ISaveDialogViewModel, IHasValidationResult
    {
        /// <summary>
        /// Maps a property name to whether it has been changed or forced by a save; only marked
        /// names keep their validation errors.
        /// </summary>
        private readonly Dictionary<string, bool> _validatedProperties;

        /// <summary>
        /// Shared empty result, which counts as valid; it is used whenever DoValidate returns null.
        /// </summary>
        private static readonly ValidationResult NoErrors = new ValidationResult();

        private bool? _dialogResult;
        private ValidationResult _validationResult;

        protected SaveDialogWindowBase(IMessageService messageService)
            : base(messageService)
        {
            // Starts with every public settable property declared on Evmeto types and not marked
            // NotValidated; all begin unmarked. Names are matched ignoring case.
            _validatedProperties = GetValidatedProperties(GetType()).ToDictionary(x => x.Name, _ => false, StringComparer.OrdinalIgnoreCase);

            // SaveAndClose follows ValidationResult.IsValid; because the result starts as
            // NoErrors, the command is enabled before any edit.
            IObservable<bool> canExecute = this.WhenAnyValue(x => x.ValidationResult.IsValid);

            SaveAndClose = ReactiveCommand.CreateFromTask(OnSave, canExecute);
            // Exceptions other than the RunbookStudioException handled in OnSave arrive here and
            // are shown as an error message.
            SaveAndClose.ThrownExceptions.Subscribe(e => ShowError(e.Message));

            // The Where predicate also marks the changed property as a side effect; changes to
            // untracked names never trigger validation.
            Changed.Where(OnPropertyChanged)
                   .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                   .SelectMany(async _ => await OnValidate())
                   .StartWith(NoErrors)
                   .BindTo(this, x => x.ValidationResult);

            // Skip(1) drops the value present at subscription, so the hook runs only for later
            // results, and always on the main thread.
            this.WhenAnyValue(x => x.ValidationResult)
                .Skip(1)
                .WhereNotNull()
                .ObserveOnMainThread()
                .Subscribe(_ => OnValidationResultChanged());
        }

        [NotValidated]
        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [NotValidated]
        public ValidationResult ValidationResult
        {
            get => _validationResult;
            protected set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        [NotValidated]
        public ReactiveCommand<Unit, Unit> SaveAndClose { get; }

        /// <summary>
        /// A name already present is reset to unmarked rather than added twice.
        /// </summary>
        protected void AddPropertiesForValidation(params string[] propertyNames)
        {
            Ensure.Any.IsNotNull(propertyNames, nameof(propertyNames));
            foreach (string propertyName in propertyNames)
            {
                _validatedProperties[propertyName] = false;
            }
        }

        protected void AddPropertiesForValidation(IEnumerable<string> propertyNames)
        {
            Ensure.Any.IsNotNull(propertyNames, nameof(propertyNames));
            foreach (string propertyName in propertyNames)
            {
                _validatedProperties[propertyName] = false;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected virtual Task<bool?> DoSave()
        {
            return Task.FromResult<bool?>(true);
        }

        protected virtual Task<ValidationResult> DoValidate()
        {
            return Task.FromResult(NoErrors);
        }

        protected virtual void OnValidationResultChanged()
        {
        }

        /// <summary>
        /// Names that are not present are ignored; removed names stop triggering validation and
        /// their errors are no longer kept.
        /// </summary>
        protected void RemovePropertiesForValidation(IEnumerable<string> propertyNames)
        {
            Ensure.Any.IsNotNull(propertyNames, nameof(propertyNames));
            foreach (string propertyName in propertyNames)
            {
                _validatedProperties.Remove(propertyName);
            }
        }

        /// <summary>
        /// Walks from the concrete type up the base chain, stopping at the first type outside the
        /// Evmeto namespace, so ReactiveObject members are never tracked.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetValidatedProperties(Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // Dirty hack: if the property info returned is declared on a base
            // class that isn't from the Evmeto namespace (ie, it's something
            // simple like ReactiveObject), then move onto the next property info.
            //
            // Assumes that a specific property won't be redefined/overridden in
            // a sub type with a different item type
            while (type.Namespace?.StartsWith("Evmeto", StringComparison.Ordinal) ?? false)
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                                                      .Where(x => x.CanWrite))
                {
                    // GetSetMethod() returns only a public setter, so a property with a protected
                    // setter, such as ValidationResult, is skipped.
                    if (property.GetSetMethod() == null)
                    {
                        continue;
                    }

                    if (property.GetAttribute<NotValidatedAttribute>() != null)
                    {
                        continue;
                    }

                    yield return property;
                }

                // Climbs to the base type; the loop also ends when a type has no namespace.
                type = type.BaseType;
            }
        }

        private void MarkTrackedProperties()
        {
            // Keys are copied first so the dictionary is not enumerated while its values are being
            // written.
            foreach (string propertyName in _validatedProperties.Keys.ToList())
            {
                _validatedProperties[propertyName] = true;
            }
        }

        private bool OnPropertyChanged(IReactivePropertyChangedEventArgs<IReactiveObject> e)
        {
            string propertyName = e.PropertyName;
            // Returning false keeps the change out of the validation pipeline.
            if (string.IsNullOrEmpty(propertyName) || !_validatedProperties.ContainsKey(propertyName))
            {
                return false;
            }

            _validatedProperties[propertyName] = true;
            return true;
        }

        private async Task OnSave()
        {
            // Marking every property shows errors even on fields the user never touched, before
            // anything is saved.
            MarkTrackedProperties();

            ValidationResult result = await OnValidate().ConfigureAwait(true);
            ValidationResult = result ?? NoErrors;
            // On an invalid result DialogResult is not set and DoSave is not called.
            if (!ValidationResult.IsValid)
            {
                return;
            }

            try
            {
                using (ShowBusyCursor())
                {
                    // ConfigureAwait(true) resumes on the UI context so DialogResult is set there;
                    // the busy cursor is released even if DoSave throws.
                    DialogResult = await DoSave().ConfigureAwait(true);
                }
            }
            catch (Common.Exceptions.RunbookStudioException e)
            {
                // A RunbookStudioException sets the result to false and shows its message; other
                // exceptions propagate to SaveAndClose.ThrownExceptions.
                DialogResult = false;
                ShowError(e.Message);
            }
        }

        private async Task<ValidationResult> OnValidate()
        {
            // This is a lazy query: the marked names are read when ToList runs after DoValidate
            // completes, so marks made in the meantime are included.
            IEnumerable<string> markedProperties = _validatedProperties.Where(x => x.Value).Select(x => x.Key);

            ValidationResult result = await DoValidate().ConfigureAwait(false);
            // A null result from DoValidate is treated as having no errors.
            return (result ?? NoErrors).ForProperties(markedProperties.ToList());
        }
    }
}
