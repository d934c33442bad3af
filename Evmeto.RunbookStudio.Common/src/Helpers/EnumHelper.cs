using System;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Common.Helpers
{
    /// <summary>
    /// Converts enum members to their description text and back, for value converters and
    /// group headings.
    /// </summary>
    public static class EnumHelper
    {
        public static string GetEnumDescription(Enum value)
        {
            return value.GetDescription();
        }

        public static bool TryParseDescription<T>(string description, out T value)
            where T : struct, Enum
        {
            if (TryParseDescription(description, typeof(T), out object result))
            {
                value = (T)result;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Finds the member whose description (or name, when it has none) equals the text,
        /// ignoring case. Gives null and false when none does.
        /// </summary>
        public static bool TryParseDescription(string description, Type enumType, out object value)
        {
            Ensure.Any.IsNotNull(enumType, nameof(enumType));

            foreach (Enum member in Enum.GetValues(enumType))
            {
                if (member.GetDescription().EqualsIgnoreCase(description))
                {
                    value = member;
                    return true;
                }
            }

            value = null;
            return false;
        }
    }
}
