using System;
using System.ComponentModel;
using System.Reflection;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Display text for enum members.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's [Description] attribute, or the member name when it has none
        /// (also for combined flags). Null gives an empty string.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            string name = value.ToString();
            var attribute = value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>(false);
            return attribute?.Description ?? name;
        }
    }
}
