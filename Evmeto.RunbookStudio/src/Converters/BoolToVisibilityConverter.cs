/*
 * Maps a bool to Visible or Collapsed for both XAML and ReactiveUI bindings, and IsInverted flips
 * the mapping; non-bool input gives null and counts as a failed conversion.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public class BoolToVisibilityConverter : IBindingTypeConverter, IEnableLogger, IValueConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Only bool-to-Visibility bindings qualify, and the high affinity of 100 lets this
            // converter win over others that report lower scores for the same pair.
            if (fromType != typeof(bool) || toType != typeof(Visibility))
            {
                return 0;
            }

            // Main converter to use
            return 100;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TryConvert(value, targetType, parameter, out object result) ? result : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is bool)
            {
                var value = (bool)from;
                // XOR with IsInverted: true with IsInverted false gives Visible, true with
                // IsInverted true gives Collapsed, and false with IsInverted true gives Visible.
                result = value ^ IsInverted ? Visibility.Visible : Visibility.Collapsed;
                return true;
            }

            result = null;
            return false;
        }

        public bool IsInverted { get; set; }
    }
}
