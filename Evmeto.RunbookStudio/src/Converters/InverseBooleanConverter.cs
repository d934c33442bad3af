/*
 * Negates a bool for WPF bindings; any non-bool value, null included, throws ArgumentException,
 * and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool flag))
            {
                throw new ArgumentException("Value is not a bool");
            }

            return !flag;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
