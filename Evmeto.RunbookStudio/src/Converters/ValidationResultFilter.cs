/*
 * Narrows a FluentValidation result down to one property's errors for binding. As a markup
 * extension it can be declared inline in XAML, where ProvideValue hands back this same instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using FluentValidation.Results;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed class ValidationResultFilter : MarkupExtension, IValueConverter
    {
        public string PropertyName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var validationResult = value as ValidationResult;

            // A null or non-ValidationResult input gives an empty result instead of null, so the
            // binding still receives a result with no errors.
            if (validationResult == null)
            {
                return new ValidationResult();
            }

            // A string converter parameter takes precedence over the PropertyName property; when
            // neither is set, the result passes through unfiltered.
            if (parameter is string propertyName)
            {
                return validationResult.ForProperty(propertyName);
            }

            if (PropertyName.IsNotNullOrEmpty())
            {
                return validationResult.ForProperty(PropertyName);
            }

            return validationResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
