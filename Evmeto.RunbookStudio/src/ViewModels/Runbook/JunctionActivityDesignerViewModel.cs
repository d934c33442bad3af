/*
 * Edits a junction activity's label, description and stroke colour as a "Properties" group and
 * lists the activity's validation failures. The constructor copies the activity's values into
 * local properties, then binds each editable one back to the activity so every later change is
 * written through. The activity's validation result passes through ThrottleUserInput, and each new
 * result replaces the contents of a source list. That list is projected to view models on the main
 * thread for display. Disposal releases the source list, its binding and the validation property
 * helper.
 */
using System;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Validators;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class JunctionActivityDesignerViewModel : GroupViewModel, IHasValidationResult
    {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
        private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;
        private string _description;
        private string _label;
        private Color? _strokeColor;

        public JunctionActivityDesignerViewModel(IActivityViewModel activity, IMessageService messageService) : base(messageService, "Properties")
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));

            Icon = Glyphs.PropertiesLarge;
            Description = activity.Description;
            Label = activity.Label;
            Name = activity.Name;
            StrokeColor = activity.StrokeColor;

            // The source list is the mutable store behind ValidationFailures and is owned by
            // _cleanUp.
            var validationFailures = new SourceList<ValidationFailure>().DisposeWith(_cleanUp);

            // Marshalling to the main thread keeps changes to the bound collection on the UI
            // thread.
            validationFailures.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform(x => new ValidationFailureViewModel(x))
                .Bind(out _errors)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Bind to model
            this.WhenAnyValue(x => x.Label)
                .BindTo(activity, x => x.Label);

            // WhenAnyValue emits the current value at once, and the local copies were taken from
            // the activity, so the first pushed value leaves the activity unchanged.
            this.WhenAnyValue(x => x.Description)
                .BindTo(activity, x => x.Description);

            this.WhenAnyValue(x => x.StrokeColor)
                .BindTo(activity, x => x.StrokeColor);

            // StartWith follows the throttle, so an empty result is available immediately and the
            // Errors subscription below has a list to read during construction.
            activity.WhenAnyValue(x => x.ValidationResult)
                .ThrottleUserInput()
                .StartWith(new ValidationResult())
                .ToProperty(this, x => x.ValidationResult, out _validationResult)
                .DisposeWith(_cleanUp);

            // Bind validation failures
            this.WhenAnyValue(x => x.ValidationResult.Errors).Subscribe(errors => validationFailures.Edit(updater =>
            {
                // Clearing and then adding inside one Edit replaces the whole list as one change
                // set, so fixed failures disappear and none are listed twice.
                updater.Clear();
                updater.AddRange(errors);
            }));
        }

        public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public string Label
        {
            get => _label;
            set => this.RaiseAndSetIfChanged(ref _label, value);
        }

        /// <summary>
        /// Name is copied once and, unlike the other properties, never bound back to the activity.
        /// </summary>
        public string Name { get; }

        public Color? StrokeColor
        {
            get => _strokeColor;
            set => this.RaiseAndSetIfChanged(ref _strokeColor, value);
        }

        public ValidationResult ValidationResult => _validationResult.Value;

        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();

            base.Dispose(disposing);
        }
    }
}
