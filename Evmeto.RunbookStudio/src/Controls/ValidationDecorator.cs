using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValidationResult = FluentValidation.Results.ValidationResult;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Wraps a field and shows the validation failures bound to it: a red border and the messages
    /// as the tooltip while there are failures, nothing otherwise.
    /// </summary>
    public class ValidationDecorator : Border, IHasValidationResult
    {
        public static readonly DependencyProperty ValidationResultProperty =
            DependencyProperty.Register(nameof(ValidationResult), typeof(ValidationResult), typeof(ValidationDecorator), new PropertyMetadata(null, OnValidationResultChanged));

        public ValidationResult ValidationResult
        {
            get { return (ValidationResult)GetValue(ValidationResultProperty); }
            set { SetValue(ValidationResultProperty, value); }
        }

        /// <summary>
        /// Marks a control as failing when the result has errors, and clears the mark (back to
        /// the control's own border and tooltip) when it has none.
        /// </summary>
        public static void ShowValidationResult(Control control, ValidationResult result)
        {
            var messages = result?.Errors.Select(x => x.ErrorMessage).Distinct().ToList();
            if (messages is null || messages.Count == 0)
            {
                control.ClearValue(BorderBrushProperty);
                control.ClearValue(ToolTipProperty);
                return;
            }

            control.BorderBrush = Brushes.Red;
            control.ToolTip = string.Join("\n", messages);
        }

        private static void OnValidationResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var decorator = (ValidationDecorator)d;
            var messages = (e.NewValue as ValidationResult)?.Errors.Select(x => x.ErrorMessage).Distinct().ToList();
            if (messages is null || messages.Count == 0)
            {
                decorator.ClearValue(BorderBrushProperty);
                decorator.ClearValue(BorderThicknessProperty);
                decorator.ClearValue(ToolTipProperty);
                return;
            }

            decorator.BorderBrush = Brushes.Red;
            decorator.BorderThickness = new Thickness(1);
            decorator.ToolTip = string.Join("\n", messages);
        }
    }
}
