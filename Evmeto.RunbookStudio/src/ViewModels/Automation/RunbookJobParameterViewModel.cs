/*
 * Wraps a runbook Parameter for editing a job input: it resolves the parameter's type name to a
 * .NET type, holds the entered value and builds a short help text. Validation results come from
 * the observable passed in and are pushed into ValidationResult, which raises change
 * notifications. Dispose ends that subscription.
 */
using System;
using System.ComponentModel;
using System.Text;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class RunbookJobParameterViewModel : ReactiveObject, IRunbookJobParameterViewModel
    {
        private ValidationResult _validationResult;
        private readonly IDisposable _cleanUp;
        private object _value;

        public RunbookJobParameterViewModel(Parameter runbookParameter, IObservable<ValidationResult> validationObservable, object initialValue = null)
        {
            Parameter = Ensure.Any.IsNotNull(runbookParameter, nameof(runbookParameter));
            // Type.GetType returns null for a name it cannot resolve, so such parameters are
            // treated as object: no string hint, and the template selector falls through to the
            // string editor.
            ParameterType = Type.GetType(runbookParameter.TypeName) ?? typeof(object);
            // A null initialValue cannot be told apart from no value, so it also falls back to the
            // type's default.
            Value = initialValue ?? ParameterType.GetDefaultValue();
            // Must come after the ParameterType assignment, since FormatHelpText reads it.
            HelpText = FormatHelpText();
            _cleanUp = validationObservable.BindTo(this, x => x.ValidationResult);
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        public string HelpText { get; }
        public object DefaultValue => Parameter.DefaultValue;
        public string Description => Parameter.Description;
        public string DisplayName => Parameter.DisplayName.ToUpperInvariant();

        public bool IsRequired => Parameter.IsRequired;

        public Parameter Parameter { get; }

        public string Id => Parameter.Id;

        public string ParameterName => Parameter.Id;

        public Type ParameterType { get; }

        public string TypeName => Parameter.TypeName;

        public ValidationResult ValidationResult
        {
            get => _validationResult;
            set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        public object Value
        {
            get => _value;
            // Raises a change notification only when the new value differs from the current one.
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        private string FormatHelpText()
        {
            StringBuilder helpTextBuilder = new StringBuilder();
            // Example: a System.String parameter yields two lines, the type line and the hint,
            // while System.Int32 yields only "Type: System.Int32".
            helpTextBuilder.AppendLine("Type: " + this.Parameter.TypeName);
            if (this.ParameterType != typeof(string))
                return helpTextBuilder.ToString();
            helpTextBuilder.AppendLine("᛫ To use a custom string value, just type it in (no quotes required).");
            return helpTextBuilder.ToString();
        }
    }
}
