/*
 * Edits a runbook's name and description and shows its validation errors. Name and description are
 * copied from the runbook view model, and edits are pushed back after 250 ms without change. The
 * runbook's validation result passes through WithState, is exposed as ValidationResult, and
 * IsValid is derived from it. Its error list is copied into a source list, which a bound
 * collection of failure view models mirrors on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using DynamicData;
using EnsureThat;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class RunbookDesignerViewModel : GroupViewModel, IHasValidationResult
    {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        /// <summary>
        /// Refilled in full whenever the errors change; ValidationFailures mirrors it through the
        /// pipeline below.
        /// </summary>
        private readonly SourceList<ValidationFailure> _validationFailures = new SourceList<ValidationFailure>();
        private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
        private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;
        private readonly ObservableAsPropertyHelper<bool> _isValid;

        private string _runbookName;
        private string _description;

        public RunbookDesignerViewModel(IRunbookViewModel runbook, IMessageService messageService)
            : base(messageService, "Properties")
        {
            Runbook = EnsureArg.IsNotNull(runbook, nameof(runbook));
            Icon = Glyphs.PropertiesLarge;

            RunbookName = runbook.RunbookName;
            Description = runbook.Description;
            RunbookType = runbook.RunbookType;

            // ObserveOn comes before Bind because the list is edited off the UI thread by the
            // throttled subscription below. The bound collection must only change on the UI
            // thread.
            _validationFailures.Connect()
                               .ObserveOn(RxApp.MainThreadScheduler)
                               .Transform(x => new ValidationFailureViewModel(x))
                               .Bind(out _errors)
                               .Subscribe()
                               .DisposeWith(_cleanUp);

            // The throttle also delays the initial value, so the runbook receives its own name
            // back 250 ms after construction.
            this.WhenAnyValue(x => x.RunbookName)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .BindTo(runbook, x => x.RunbookName);

            this.WhenAnyValue(x => x.Description)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .BindTo(runbook, x => x.Description);

            // StartWith supplies an empty result, which counts as valid, until the runbook
            // produces its first result.
            this.WhenAnyValue(x => x.Runbook.ValidationResult)
                .Select(x => x.WithState(runbook.Runbook))
                .StartWith(new ValidationResult())
                .ToProperty(this, x => x.ValidationResult, out _validationResult, deferSubscription: false, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // A null result counts as valid.
            this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x?.IsValid ?? true)
                .ToProperty(this, x => x.IsValid, out _isValid, deferSubscription: false, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // This throttle has no scheduler argument, so the edit below runs on Rx's default
            // scheduler rather than the UI thread.
            this.WhenAnyValue(x => x.ValidationResult.Errors)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .Subscribe(errors =>
                {
                    // Clear and AddRange inside one Edit produce a single change set, so bound
                    // views never see the empty intermediate list.
                    _validationFailures.Edit(updater =>
                    {
                        updater.Clear();
                        updater.AddRange(errors);
                    });
                });
        }

        public IRunbookViewModel Runbook { get; }
        public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool IsValid => _isValid.Value;

        public string RunbookName
        {
            get => _runbookName;
            set => this.RaiseAndSetIfChanged(ref _runbookName, value);
        }

        public RunbookType RunbookType { get; }
        /// <summary>
        /// Falls back to an empty result, which counts as valid, when the helper holds null.
        /// </summary>
        public ValidationResult ValidationResult => _validationResult.Value ?? new ValidationResult();

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
