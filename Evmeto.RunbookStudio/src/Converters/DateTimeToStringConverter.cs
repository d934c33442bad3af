/*
 * Formats a DateTime or DateTimeOffset as text using the invariant culture, for XAML and
 * ReactiveUI bindings alike; other inputs produce no string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed class DateTimeToStringConverter : IBindingTypeConverter, IEnableLogger, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The XAML converter parameter is not forwarded, so XAML bindings always use the "G"
            // format.
            return TryConvert(value, targetType, null, out object result) ? result : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(DateTime) || fromType == typeof(DateTimeOffset))
            {
                return 1;
            }

            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // A string hint from ReactiveUI is used as the format string; otherwise "G" is used,
            // the general date with long time pattern.
            string format = conversionHint as string ?? "G";
            switch (from)
            {
                case DateTimeOffset valueAsDateTimeOffset:
                    // Only the DateTime part of the offset is formatted, so the offset itself does
                    // not appear in the text.
                    result = valueAsDateTimeOffset.DateTime.ToString(format, CultureInfo.InvariantCulture);
                    break;
                case DateTime valueAsDateTime:
                    result = valueAsDateTime.ToString(format, CultureInfo.InvariantCulture);
                    break;
                default:
                    // Failure sets an empty string here, but Convert still turns a failed
                    // conversion into null.
                    result = string.Empty;
                    return false;
            }

            return true;
        }
    }
}
