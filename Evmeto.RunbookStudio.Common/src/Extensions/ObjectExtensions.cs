using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using EnsureThat;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Converts values typed in editors to parameter and field types, and values back to text.
    /// Conversions use the invariant culture so stored values do not depend on the user's
    /// locale.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts the value to the type (a nullable type to its underlying type): "5" to int
        /// gives 5. Null gives null. A value that cannot be converted gives null, or throws when
        /// throwOnError is set.
        /// </summary>
        public static object ChangeTypeTo(this object value, Type type, bool throwOnError = false)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            try
            {
                return Convert(value, Nullable.GetUnderlyingType(type) ?? type);
            }
            catch (Exception) when (!throwOnError)
            {
                return null;
            }
        }

        /// <summary>
        /// True when ChangeTypeTo succeeds. Null fits reference and nullable types only.
        /// </summary>
        public static bool CanChangeTypeTo(this object value, Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            if (value == null)
            {
                return !type.IsValueType || type.IsNullable();
            }

            try
            {
                Convert(value, Nullable.GetUnderlyingType(type) ?? type);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The value as invariant-culture text; null gives an empty string.
        /// </summary>
        public static string ToSafeString(this object value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public static string ToYesNoString(this bool value)
        {
            return value ? "Yes" : "No";
        }

        public static string ToStringInvariant<T>(this T value, string format)
            where T : IFormattable
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type.IsEnum && value is string name)
            {
                return Enum.Parse(type, name, true);
            }

            // The target's converter is asked first, then the value's; IsSafeToConvertTo asks them
            // the other way round.
            TypeConverter targetConverter = TypeDescriptor.GetConverter(type);
            if (targetConverter.CanConvertFrom(value.GetType()))
            {
                return targetConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }

            TypeConverter valueConverter = TypeDescriptor.GetConverter(value);
            if (valueConverter.CanConvertTo(type))
            {
                return valueConverter.ConvertTo(null, CultureInfo.InvariantCulture, value, type);
            }

            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of the named public instance property, or null when the object is null or has no
        /// such property: for types that carry a value under the same name without a common base type.
        /// </summary>
        public static object GetPropertyValue(this object source, string propertyName)
        {
            return source?.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)?.GetValue(source);
        }
    }
}
