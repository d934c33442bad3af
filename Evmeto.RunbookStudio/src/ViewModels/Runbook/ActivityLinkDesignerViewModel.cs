/*
 * Backs a properties panel for one activity link. The constructor copies the link's current values
 * into local properties, then binds each editable property back to the parent so that every later
 * edit is written to it. The parent's validation result is mirrored into a source list, which is
 * turned into failure view models on the UI thread for display. Subscriptions added to _cleanUp
 * end in Dispose.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using DynamicData;
using ReactiveUI;
using Infragistics.Controls.Charts;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ActivityLinkDesignerViewModel : GroupViewModel
    {
        private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
        /// <summary>
        /// Holds the parent's current validation failures; its whole contents are replaced each
        /// time the parent's error list changes.
        /// </summary>
        private readonly SourceList<ValidationFailure> _validationFailures = new SourceList<ValidationFailure>();
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        /// <summary>
        /// Mirrors Parent.ValidationResult, with null replaced by an empty result so that
        /// ValidationResult.Errors can be read without a null check.
        /// </summary>
        private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;
        private string _comment;
        private bool _isErrorLink;
        private string _label;
        private LinkType _linkType;
        private System.Windows.Media.Color? _strokeColor;
        private DiagramConnectionType _connectionType;

        public ActivityLinkDesignerViewModel(IActivityLinkViewModel parent, IMessageService messageService) : base(messageService)
        {
            Parent = parent.EnsureArg(nameof(parent)).IsNotNull().Value;

            DisplayName = "Properties";
            Icon = Glyphs.PropertiesLarge;

            // Values are copied before the bindings below are made, so the first emission of each
            // binding writes the parent's own value back to it.
            LinkType = parent.LinkType;
            // A bool view of LinkStreamType: only Error reads as true. On write-back, true maps to
            // Error and false to Output, so any other stream type becomes Output.
            IsErrorLink = parent.LinkStreamType == LinkStreamType.Error;
            Label = parent.Label;
            Comment = parent.Description;
            IsExceptionHandlingSupported = parent.IsExceptionHandlingSupported;
            StrokeColor = parent.StrokeColor;
            ConnectionType = parent.ConnectionType;

            // Failures are projected on the main scheduler, so the bound _errors collection only
            // changes on the UI thread.
            _validationFailures.Connect().ObserveOn(RxApp.MainThreadScheduler)
                .Transform(x => new ValidationFailureViewModel(x))
                .Bind(out _errors)
                .Subscribe()
                .DisposeWith(_cleanUp);

            this.WhenAnyValue(x => x.Parent.ValidationResult)
                .Select(x => x ?? new ValidationResult())
                .ToProperty(this, x => x.ValidationResult, out _validationResult, false, RxApp.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            this.WhenAnyValue(x => x.LinkType)
                .BindTo(parent, x => x.LinkType);

            this.WhenAnyValue(x => x.IsErrorLink)
                .Select(x => x ? LinkStreamType.Error : LinkStreamType.Output)
                .BindTo(parent, x => x.LinkStreamType);

            this.WhenAnyValue(x => x.Label)
                .BindTo(parent, x => x.Label);

            this.WhenAnyValue(x => x.StrokeColor)
                .BindTo(parent, x => x.StrokeColor);

            // Together with the binding above, this keeps StrokeColor in sync in both directions.
            // RaiseAndSetIfChanged ignores an equal value, which stops the echo from looping.
            this.WhenAnyValue(x => x.Parent.StrokeColor)
                .BindTo(this, x => x.StrokeColor)
                .DisposeWith(_cleanUp);

            // Only Comment passes through ThrottleUserInput before it reaches the parent's
            // Description. The other properties are written as soon as they change.
            this.WhenAnyValue(x => x.Comment)
                .ThrottleUserInput()
                .BindTo(parent, x => x.Description);

            this.WhenAnyValue(x => x.ConnectionType)
                .BindTo(parent, x => x.ConnectionType);

            // A clear followed by AddRange inside one Edit publishes a single change set. The
            // displayed list therefore never shows a partial mix of old and new failures.
            this.WhenAnyValue(x=>x.ValidationResult.Errors).Subscribe(errors => _validationFailures.Edit(updater=> { 
                updater.Clear(); 
                updater.AddRange(errors);
            }));
        }

        public IActivityLinkViewModel Parent { get; }

        public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;

        public string Comment
        {
            get => _comment;
            set => this.RaiseAndSetIfChanged(ref _comment, value);
        }

        public bool IsErrorLink
        {
            get => _isErrorLink;
            set => this.RaiseAndSetIfChanged(ref _isErrorLink, value);
        }

        public bool IsExceptionHandlingSupported { get; }

        public string Label
        {
            get => _label;
            set => this.RaiseAndSetIfChanged(ref _label, value);
        }

        public LinkType LinkType
        {
            get => _linkType;
            set => this.RaiseAndSetIfChanged(ref _linkType, value);
        }
        
        public System.Windows.Media.Color? StrokeColor
        {
            get => _strokeColor;
            set => this.RaiseAndSetIfChanged(ref _strokeColor, value);
        }

        public DiagramConnectionType ConnectionType
        {
            get => _connectionType;    
            set => this.RaiseAndSetIfChanged(ref _connectionType, value);
        }

        public ValidationResult ValidationResult => _validationResult.Value;

        /// <summary>
        /// Ends the subscriptions collected in _cleanUp before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }
    }
}
