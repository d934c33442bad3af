/*
 * A combo box that shows the validation failures set on it through its ValidationResult property.
 */
using System.Windows;
using System.Windows.Controls;
using ValidationResult = FluentValidation.Results.ValidationResult;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A drop-down field of a form: a combo box that also shows the validation failures bound to
    /// it.
    /// </summary>
    public class SelectionField : ComboBox, IHasValidationResult
    {
        public static readonly DependencyProperty ValidationResultProperty =
            DependencyProperty.Register(nameof(ValidationResult), typeof(ValidationResult), typeof(SelectionField), new PropertyMetadata(null, OnValidationResultChanged));

        public ValidationResult ValidationResult
        {
            get { return (ValidationResult)GetValue(ValidationResultProperty); }
            set { SetValue(ValidationResultProperty, value); }
        }

        private static void OnValidationResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The shared helper marks the combo box itself with a red border and a tooltip of the
            // distinct messages. A null result, or one with no errors, clears both. Unlike
            // ValidationDecorator, it leaves BorderThickness unchanged.
            ValidationDecorator.ShowValidationResult((Control)d, (ValidationResult)e.NewValue);
        }
    }
}
