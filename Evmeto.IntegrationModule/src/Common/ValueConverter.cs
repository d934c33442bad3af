using System;
using System.ComponentModel;
using System.Globalization;

namespace Evmeto.IntegrationModule.Common
{
    /// <summary>
    /// Converts a value to another type: strings are parsed (enums by name, ignoring case; other types
    /// through their type converter), other values go through <see cref="Convert.ChangeType(object, Type, IFormatProvider)"/>.
    /// </summary>
    public sealed class ValueConverter
    {
        /// <summary>
        /// Converts the value; null stays null.
        /// </summary>
        /// <exception cref="FormatException">The string is not a value of the type.</exception>
        /// <exception cref="InvalidCastException">The value cannot be converted to the type.</exception>
        public object Convert(object value, Type conversionType, IFormatProvider formatProvider)
        {
            if (conversionType == null) throw new ArgumentNullException(nameof(conversionType));

            if (value == null || conversionType.IsInstanceOfType(value))
            {
                return value;
            }

            var culture = formatProvider as CultureInfo ?? CultureInfo.InvariantCulture;

            if (value is string text)
            {
                if (conversionType.IsEnum)
                {
                    return Enum.Parse(conversionType, text, true);
                }

                var converter = TypeDescriptor.GetConverter(conversionType);
                if (converter.CanConvertFrom(typeof(string)))
                {
                    try
                    {
                        return converter.ConvertFromString(null, culture, text);
                    }
                    catch (Exception e) when (!(e is FormatException))
                    {
                        throw new FormatException($"'{text}' is not a valid {conversionType.Name}.", e);
                    }
                }
            }

            if (conversionType.IsEnum)
            {
                return Enum.ToObject(conversionType, value);
            }

            return System.Convert.ChangeType(value, conversionType, formatProvider);
        }
    }
}
