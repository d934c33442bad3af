/*
 * Abstract base for form field user controls that carries five dependency properties: the bound
 * property name, a FluentValidation result, a required flag, a label and help text. Each
 * property's static change callback forwards the old and new values to a protected virtual hook.
 * The hooks are empty here, so subclasses react to a change by overriding only the hooks they
 * need. ToString reports the label.
 */
using System.Windows;
using System.Windows.Controls;
using ValidationResult = FluentValidation.Results.ValidationResult;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.Controls
{
    public abstract class FieldControl : UserControl, IHasValidationResult
    {
        /// <summary>
        /// Inherits lets a PropertyName set on an enclosing FieldControl flow down to FieldControls
        /// nested inside it, unless a nested one sets its own value.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register(nameof(PropertyName), typeof(string), typeof(FieldControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnPropertyNameChanged));

        /// <summary>
        /// This is FluentValidation's ValidationResult, picked by the using alias above because
        /// System.Windows.Controls also defines a ValidationResult.
        /// </summary>
        public static readonly DependencyProperty ValidationResultProperty =
            DependencyProperty.Register(nameof(ValidationResult), typeof(ValidationResult), typeof(FieldControl), new FrameworkPropertyMetadata(null, OnValidationResultChanged));

        /// <summary>
        /// The callback runs only when the effective value changes, so a field that stays at the
        /// default false never reaches OnIsRequiredChanged.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(nameof(IsRequired), typeof(bool), typeof(FieldControl), new PropertyMetadata(false, OnIsRequiredChanged));

        /// <summary>
        /// This PropertyMetadata overload supplies only the callback, so the default is null for
        /// this string property. The same holds for HelpText.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(FieldControl), new PropertyMetadata(OnLabelChanged));

        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register(nameof(HelpText), typeof(string), typeof(FieldControl), new PropertyMetadata(OnHelpTextChanged));

        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        public ValidationResult ValidationResult
        {
            get { return (ValidationResult)GetValue(ValidationResultProperty); }
            set { SetValue(ValidationResultProperty, value); }
        }

        /// <summary>
        /// Empty hooks that subclasses override. They are reached only through the static callbacks
        /// below, after the new value has already been stored.
        /// </summary>
        protected virtual void OnHelpTextChanged(string oldValue, string newValue)
        {
        }

        protected virtual void OnIsRequiredChanged(bool oldValue, bool newValue)
        {
        }

        protected virtual void OnLabelChanged(string oldValue, string newValue)
        {
        }

        protected virtual void OnPropertyNameChanged(string oldValue, string newValue)
        {
        }

        protected virtual void OnValidationResultChanged(ValidationResult oldValue, ValidationResult newValue)
        {
        }

        /// <summary>
        /// The static callbacks use an as cast with a null-conditional call, so a DependencyObject
        /// that is not a FieldControl is ignored instead of throwing.
        /// </summary>
        private static void OnHelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnHelpTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// OldValue and NewValue arrive boxed, and they unbox to bool because the property is
        /// registered as bool with a bool default.
        /// </summary>
        private static void OnIsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnIsRequiredChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnLabelChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void OnPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnPropertyNameChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void OnValidationResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnValidationResultChanged((ValidationResult)e.OldValue, (ValidationResult)e.NewValue);
        }
        /// <summary>
        /// A null Label falls back to the base UserControl text. An empty Label is returned as it
        /// is.
        /// </summary>
        public override string ToString()
        {
            return Label ?? base.ToString();
        }
    }
}
