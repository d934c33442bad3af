/*
 * Negates a bool, and can combine that with another value converter passed as the binding
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    public class BooleanValueInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is IValueConverter))
            {
                // With no nested converter, a bool is negated directly and anything else returns
                // UnsetValue, which tells WPF the binding produced no value.
                return value is bool ? !(bool)value : DependencyProperty.UnsetValue;
            }

            var valueConverter = (IValueConverter)parameter;

            // With a nested converter, a bool input is negated before it is passed in; a non-bool
            // input is passed in unchanged, and the converter's bool result is negated afterwards.
            if (value is bool)
            {
                var valueToConvert = !(bool)value;
                return valueConverter.Convert(valueToConvert, targetType, null, culture);
            }

            var convertedValue = valueConverter.Convert(value, targetType, null, culture);

            return convertedValue is bool ? !(bool)convertedValue : DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
