/*
 * Converts an enum value to its description string, or a description string back to a named enum
 * type. Affinity is 1 only for enum-to-string or string-to-enum pairs. Convert returns the input
 * unchanged when conversion fails. ConvertBack always returns its input as is.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Evmeto.RunbookStudio.Common.Helpers;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public class EnumDescriptionValueConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // The inner check runs only when the enum-to-string direction fails, so either
            // direction is enough for affinity 1.
            if (fromType is null || !fromType.IsEnum || typeof(string) != toType)
            {
                if (toType is null || !toType.IsEnum || typeof(string) != fromType)
                {
                    return 0;
                }
            }

            return 1;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is Enum value && typeof(string) == toType)
            {
                result = EnumHelper.GetEnumDescription(value);
                return true;
            }

            if (from is string description && toType != null && toType.IsEnum)
            {
                return EnumHelper.TryParseDescription(description, toType, out result);
            }

            // Convert never returns this empty string, because on failure it hands back the
            // original value.
            result = string.Empty;
            return false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TryConvert(value, targetType, parameter, out object result) ? result : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
