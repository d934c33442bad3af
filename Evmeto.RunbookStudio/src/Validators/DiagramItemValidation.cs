/*
 * Stores a FluentValidation result on any WPF element as an attached property and mirrors it into
 * the element's tooltip. Setting the property through SetValidationResult fires
 * OnValidationResultChanged. That callback joins the result's error messages and shows them as the
 * tooltip, or clears the tooltip when the text is null or empty.
 */
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using System.Windows;

namespace Evmeto.RunbookStudio.Validators
{
    public static class DiagramItemValidation
    {
        /// <summary>
        /// The default value is one ValidationResult instance shared by every element. Reading the
        /// default does not fire the change callback, so the tooltip stays untouched until a result
        /// is set.
        /// </summary>
        public static readonly DependencyProperty ValidationResultProperty =
        DependencyProperty.RegisterAttached("ValidationResult", typeof(ValidationResult), typeof(DiagramItemValidation),
                                            new PropertyMetadata(new ValidationResult(),
                                                                 OnValidationResultChanged));

        public static ValidationResult GetValidationResult(FrameworkElement target)
        {
            Ensure.Any.IsNotNull(target, nameof(target));
            return (ValidationResult)target.GetValue(ValidationResultProperty);
        }

        public static void OnValidationResultChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The callback ignores senders that are not FrameworkElements and new values that are
            // not ValidationResults, including null. In those cases the tooltip is left as it was.
            if (!(sender is FrameworkElement element))
            {
                return;
            }

            if (!(args.NewValue is ValidationResult result))
            {
                return;
            }

            var errorMessage = result.ErrorMessages();
            // Assigning null rather than empty text removes the tooltip completely when there are
            // no errors.
            element.ToolTip = errorMessage.IsNullOrEmpty() ?
                null :
                errorMessage;
        }

        public static void SetValidationResult(FrameworkElement target, ValidationResult value)
        {
            Ensure.Any.IsNotNull(target, nameof(target));
            target.SetValue(ValidationResultProperty, value);
        }
    }
}
