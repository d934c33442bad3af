/*
 * Shifts a zero-based number to one-based for display, so a caret index of 0 shows as 1 and 41
 * shows as 42.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    public class CaretValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 gives 0 for null, so null shows as 1; a value that cannot become an
            // int throws.
            return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
