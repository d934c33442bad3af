/*
 * Base for data source view models: holds the current data source and recomputes a description and
 * a validation result whenever DataSource is replaced. Derived classes supply rules through
 * DoValidate and text through FormatDescription, which default to an empty result and the source's
 * ToString. Subclasses release their own subscriptions in the Dispose(bool) hook.
 */
using System;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class DataSourceViewModelBase<T> :
        ViewModelBase,
        IDataSourceViewModel, 
        IHasValidationResult,
        IDisposable where T : class, IDataSource
    {
        private readonly ObservableAsPropertyHelper<string> _description;

        private T _dataSource;
        private ValidationResult _validationResult;

        protected DataSourceViewModelBase(T dataSource, IMessageService messageService) : base(messageService)
        {
            DataSource = EnsureArg.IsNotNull(dataSource, nameof(dataSource));

            // deferSubscription delays this pipeline until Description is first read, and the
            // resulting value is delivered on the main thread.
            _description = this.WhenAnyValue(x => x.DataSource)
                .Select(_ => FormatDescription())
                .ToProperty(this, x => x.Description, deferSubscription: true, scheduler: RxApp.MainThreadScheduler);

            // This subscription validates the initial source at once, calling the virtual
            // DoValidate before derived constructors finish, so overrides must not rely on fields
            // set in those constructors.
            this.WhenAnyValue(x => x.DataSource)
                .Subscribe(_ => Validate());
        }

        public T DataSource
        {
            get { return _dataSource; }
            protected set
            {
                this.RaiseAndSetIfChanged(ref _dataSource, value);
            }
        }

        IDataSource IDataSourceViewModel.DataSource { get { return DataSource; } }

        public ValidationResult ValidationResult
        {
            // Never returns null: when nothing has been set, an empty result is created lazily
            // without raising a change notification.
            get { return _validationResult ?? (_validationResult = new ValidationResult()); }
            protected set
            {
                this.RaiseAndSetIfChanged(ref _validationResult, value);
            }
        }

        public string Description { get { return _description.Value; } }

        public void Validate()
        {
            ValidationResult = DoValidate();
        }

        protected virtual ValidationResult DoValidate()
        {
            return new ValidationResult();
        }

        protected virtual string FormatDescription()
        {
            return DataSource.ToString();
        }

        public override string ToString()
        {
            // Null-safe, returning an empty string when no source is held.
            return DataSource?.ToString() ?? string.Empty;
        }

        public void Dispose()
        {
            Dispose(true);
            // Standard dispose pattern: derived cleanup runs through Dispose(true), and
            // finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}
