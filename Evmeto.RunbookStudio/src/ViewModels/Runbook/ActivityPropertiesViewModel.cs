/*
 * A property panel for one activity: it copies the activity's name, label, description, flags and
 * stroke colour into its own properties, then pushes later edits back to the activity. Label and
 * description edits are throttled before they reach the activity. In the other direction, it
 * follows the activity's stroke colour and validation result. The validation result yields the
 * failure count and a list of failure view-models bound for the UI. Subscriptions held in the
 * disposable container are released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using DynamicData;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Edits flow from this view-model to the activity; only stroke colour and validation results
    /// flow back.
    /// </summary>
    public class ActivityPropertiesViewModel : GroupViewModel, IHasValidationResult
    {

        private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
        private readonly ObservableAsPropertyHelper<int> _failureCount;
        /// <summary>
        /// Holds the raw failures of the latest validation result; its contents are replaced
        /// wholesale and projected into _errors.
        /// </summary>
        private readonly SourceList<ValidationFailure> _validationFailures = new SourceList<ValidationFailure>();
        private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;

        /// <summary>
        /// Collects the subscriptions that Dispose releases.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        private string _description;
        private bool _exceptionsToErrors;
        private bool _isCheckpoint;
        private bool _isEnabled;
        private string _label;
        private Color? _strokeColor;

        public ActivityPropertiesViewModel(IActivityViewModel activity,
            IMessageService messageService) : base(messageService, "Properties")
        {
            Activity = Ensure.Any.IsNotNull(activity, nameof(activity));

            Icon = Glyphs.PropertiesLarge;

            // Values are copied before the bindings are created, so each binding's first emission
            // writes the activity's own value back unchanged.
            Name = activity.Name;
            Label = activity.Label;
            Description = activity.Description;
            IsEnabled = activity.IsEnabled;
            IsCheckpoint = activity.IsCheckpoint;
            ExceptionsToErrors = activity.ExceptionsToErrors;

            // Read once from the runbook; these two flags never update afterwards.
            IsCheckpointSupported = activity.Runbook.IsCheckpointSupported;
            IsExceptionHandlingSupported = activity.Runbook.IsExceptionHandlingSupported;
            StrokeColor = activity.StrokeColor;

            // Each failure is wrapped in a ValidationFailureViewModel and bound into _errors on
            // the UI thread, which is what ValidationFailures exposes.
            _validationFailures.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform(x => new ValidationFailureViewModel(x))
                .Bind(out _errors)
                .Subscribe()
                .DisposeWith(_cleanUp);

            #region View-Model Binding
            // Throttled so that typing does not write every keystroke to the activity.
            this.WhenAnyValue(x => x.Label)
                .ThrottleUserInput()
                .BindTo(activity, x => x.Label);

            this.WhenAnyValue(x => x.IsEnabled)
                .BindTo(activity, x => x.IsEnabled);

            this.WhenAnyValue(x => x.IsCheckpoint)
                .BindTo(activity, x => x.IsCheckpoint);

            this.WhenAnyValue(x => x.Description)
                .ThrottleUserInput()
                .BindTo(activity, x => x.Description);

            this.WhenAnyValue(x => x.ExceptionsToErrors)
                .BindTo(activity, x => x.ExceptionsToErrors);

            this.WhenAnyValue(x => x.StrokeColor)
                .BindTo(activity, x => x.StrokeColor);

            // Stroke colour is bound both ways; RaiseAndSetIfChanged raises nothing when the value
            // is equal, so an echoed colour does not loop.
            this.WhenAnyValue(x => x.Activity.StrokeColor)
                .BindTo(this, x => x.StrokeColor)
                .DisposeWith(_cleanUp);

            // Throttled and marshalled to the UI thread; until a value arrives the
            // ValidationResult getter falls back to an empty result.
            this.WhenAnyValue(x => x.Activity.ValidationResult)
                .ThrottleUserInput()
                .ToProperty(this, x => x.ValidationResult, out _validationResult, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            //Whenever the validation results have changed, grab the new count
            _failureCount = this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x.Errors.Count)
                .ToProperty(this, x => x.FailureCount)
                .DisposeWith(_cleanUp);


            // Fires whenever the result or its Errors collection reference changes, and
            // resynchronises the failure list.
            this.WhenAnyValue(x => x.ValidationResult.Errors)
                .Subscribe(errors =>
                {
                    _validationFailures.Edit(updater =>
                    {
                        // Clear and AddRange inside one Edit reach subscribers as a single change
                        // set, so the bound list never shows a half-updated state.
                        updater.Clear();
                        updater.AddRange(errors);
                    });
                });

            #endregion
        }

        public IActivityViewModel Activity { get; }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool ExceptionsToErrors
        {
            get => _exceptionsToErrors;
            set => this.RaiseAndSetIfChanged(ref _exceptionsToErrors, value);
        }

        public int FailureCount => _failureCount.Value;

        public bool IsCheckpoint
        {
            get => _isCheckpoint;
            set => this.RaiseAndSetIfChanged(ref _isCheckpoint, value);
        }

        public bool IsCheckpointSupported { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        public bool IsExceptionHandlingSupported { get; }

        public string Label
        {
            get => _label;
            set => this.RaiseAndSetIfChanged(ref _label, value);
        }

        public string Name { get; }

        public Color? StrokeColor
        {
            get => _strokeColor;
            set => this.RaiseAndSetIfChanged(ref _strokeColor, value);
        }

        public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;

        /// <summary>
        /// An empty ValidationResult has no errors, so FailureCount reads 0 before the first
        /// throttled result arrives.
        /// </summary>
        public ValidationResult ValidationResult => _validationResult.Value ?? new ValidationResult();

        /// <summary>
        /// Releases the subscriptions before the base class disposes its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
