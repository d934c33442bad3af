using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters;

/// <summary>
/// Converts a bool value to a visibility.
/// </summary>
[ValueConversion(typeof(bool), typeof(bool))]
public class InvertedBooleanToVisibilityConverter : IValueConverter
{
    public InvertedBooleanToVisibilityConverter()
    {
    }

    /// <summary>
    /// Converts a boolean value to visibility value.
    /// True is collapsed, false is visible
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a bool, including null, shows the element.
        if (value is bool)
        {
            var invert = (bool)value;
            return invert ? Visibility.Collapsed : Visibility.Visible;
        }

        return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility)
        {
            var visible = (Visibility)value;
            // Only Collapsed converts back to true. Hidden converts back to false.
            return visible == Visibility.Collapsed;
        }

        return true;
    }
}
