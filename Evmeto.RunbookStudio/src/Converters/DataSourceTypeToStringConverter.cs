/*
 * Converts between DataSourceType and its description string for both ReactiveUI bindings and WPF
 * bindings. Convert and ConvertBack both defer to TryConvert, so the direction is chosen by the
 * value and target types, not by which method is called. A failed conversion yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Helpers;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public class DataSourceTypeToStringConverter : IBindingTypeConverter, IValueConverter, IEnableLogger
    {
        /// <summary>
        /// Claims any pair where either side is DataSourceType, even when the other side is not
        /// string; TryConvert still returns false for such pairs.
        /// </summary>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType != typeof(DataSourceType) && toType != typeof(DataSourceType))
            {
                return 0;
            }

            return 1;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            var dataSourceType = default(DataSourceType);
            // An enum value aimed at a type other than string falls through to the failure result.
            if (from is DataSourceType sourceType)
            {
                dataSourceType = sourceType;
                if (toType == typeof(string))
                {
                    result = DataSourceTypeHelpers.GetDescription(dataSourceType);
                    return true;
                }
            }

            if (from is string && toType == typeof(DataSourceType))
            {
                // A string that matches no enum description fails and leaves result null.
                if (from is string description && EnumHelper.TryParseDescription(description, out dataSourceType))
                {
                    result = dataSourceType;
                    return true;
                }
            }

            result = null;
            return false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TryConvert(value, targetType, parameter, out var result) ? result : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TryConvert(value, targetType, parameter, out var result) ? result : null;
        }
    }
}
