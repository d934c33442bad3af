/*
 * Converts between bool and the strings "Yes" and "No" in both directions. TryConvert routes
 * ReactiveUI bindings to the same Convert and ConvertBack that XAML uses, and only the
 * bool-to-string and string-to-bool pairs get affinity.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public class BoolToYesNoConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        private const string YesString = "Yes";
        private const string NoString = "No";

        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(bool) && toType == typeof(string))
            {
                return 1;
            }

            if (fromType == typeof(string) && toType == typeof(bool))
            {
                return 1;
            }

            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // Each branch also checks toType, so a bool bound to a non-string target is refused
            // even though Convert could handle it.
            if (from is bool && toType == typeof(string))
            {
                result = Convert(from, toType, null, CultureInfo.InvariantCulture);
                return true;
            }

            if (from is string && toType == typeof(bool))
            {
                result = ConvertBack(from, toType, null, CultureInfo.InvariantCulture);
                return true;
            }

            result = null;
            return false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a true bool becomes "No", and that includes null and non-bool
            // values.
            return value is bool boolValue && boolValue
                ? YesString
                : NoString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matching ignores case, so "yes" and "YES" give true; every other string, and any
            // non-string value, gives false.
            return value is string valueString && valueString.Equals(YesString, StringComparison.OrdinalIgnoreCase);
        }
    }
}
