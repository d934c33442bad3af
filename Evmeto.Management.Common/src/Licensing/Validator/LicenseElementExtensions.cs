/*
 * Reads typed attributes of a licence element; an unparsable date, or a missing or unparsable
 * enum, throws LicensingException with code MalformedLicense.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Evmeto.Management.Common.Exception;

namespace Evmeto.Management.Common.Licensing.Validator
{
    /// <summary>
    /// Reads the attributes of a verified licence element.
    /// </summary>
    internal static class LicenseElementExtensions
    {
        /// <summary>
        /// Returns null when the element has no attribute of that name.
        /// </summary>
        public static string GetString(this XElement element, string name) => element.Attribute(name)?.Value;

        public static DateTime? GetDate(this XElement element, string name)
        {
            var value = element.GetString(name);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // A value without an offset counts as UTC; one with an offset is converted to UTC.
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var result))
            {
                throw new LicensingException(LicensingException.MalformedLicense, $"The license field '{name}' holds no date.");
            }

            return result;
        }

        public static TEnum GetEnum<TEnum>(this XElement element, string name)
            where TEnum : struct
        {
            // Case-sensitive: "Tenant" parses but "tenant" does not; a missing attribute passes
            // null, which fails and throws.
            if (!Enum.TryParse(element.GetString(name), false, out TEnum result))
            {
                throw new LicensingException(LicensingException.MalformedLicense, $"The license field '{name}' holds no {typeof(TEnum).Name}.");
            }

            return result;
        }
    }
}
