using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Evmeto.IntegrationModule.Common
{
    /// <summary>
    /// Formats values as PowerShell literals: $null, $true and $false, numbers in the invariant culture,
    /// strings, enums, Guids and characters in single quotes with embedded quotes doubled, dates as
    /// [DateTime] casts of their round-trip form, dictionaries as hashtables and other sequences as arrays.
    /// The format argument is not used: callers pass the id of the parameter being formatted.
    /// </summary>
    public sealed class PowerShellFormatProvider : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            switch (arg)
            {
                case null:
                    return "$null";
                case bool value:
                    return value ? "$true" : "$false";
                case string value:
                    return Quote(value);
                case char value:
                    return Quote(value.ToString());
                case Enum value:
                    return Quote(value.ToString());
                case Guid value:
                    return Quote(value.ToString("D"));
                case DateTime value:
                    return "[DateTime]" + Quote(value.ToString("o", CultureInfo.InvariantCulture));
                case DateTimeOffset value:
                    return "[DateTimeOffset]" + Quote(value.ToString("o", CultureInfo.InvariantCulture));
                case TimeSpan value:
                    return "[TimeSpan]" + Quote(value.ToString("c", CultureInfo.InvariantCulture));
                case IDictionary value:
                    return FormatHashtable(value, formatProvider);
                case IEnumerable value:
                    return "@(" + string.Join(", ", value.Cast<object>().Select(x => Format(format, x, formatProvider))) + ")";
                case IFormattable value:
                    return value.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Quote(arg.ToString());
            }
        }

        private string FormatHashtable(IDictionary value, IFormatProvider formatProvider)
        {
            var builder = new StringBuilder("@{");
            var first = true;
            foreach (DictionaryEntry entry in value)
            {
                if (!first)
                {
                    builder.Append("; ");
                }

                builder.Append(Quote(Convert.ToString(entry.Key, CultureInfo.InvariantCulture)));
                builder.Append(" = ");
                builder.Append(Format(null, entry.Value, formatProvider));
                first = false;
            }

            return builder.Append('}').ToString();
        }

        private static string Quote(string value) => "'" + value.Replace("'", "''") + "'";
    }
}
