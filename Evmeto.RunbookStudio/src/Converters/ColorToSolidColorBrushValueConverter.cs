/*
 * A WPF value converter that wraps a Color in a SolidColorBrush; null passes through as null, any
 * other value type throws InvalidOperationException naming that type, and ConvertBack is not
 * supported, so it only fits one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Evmeto.Azure.GraphRunbook.Model;

namespace Evmeto.RunbookStudio.Converters
{
    public class ColorToSolidColorBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if (value is System.Windows.Media.Color)
            {
                System.Windows.Media.Color color = (System.Windows.Media.Color) value;
                return new SolidColorBrush(color);
            }
            else
            {
                Type type = value.GetType();
                throw new InvalidOperationException("Unsupported type [" + type.Name + "]");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
