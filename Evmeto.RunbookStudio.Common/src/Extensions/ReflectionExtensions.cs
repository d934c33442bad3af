using System;
using System.Reflection;
using EnsureThat;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Attribute lookups on properties, used to skip properties marked for no validation or no
    /// change tracking.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The property's attribute of that type, inherited ones included, or null.
        /// </summary>
        public static T GetAttribute<T>(this PropertyInfo property)
            where T : Attribute
        {
            Ensure.Any.IsNotNull(property, nameof(property));

            return property.GetCustomAttribute<T>(true);
        }

        public static bool IsAttributeDefined<T>(this PropertyInfo property, bool inherit = true)
            where T : Attribute
        {
            Ensure.Any.IsNotNull(property, nameof(property));

            return property.IsDefined(typeof(T), inherit);
        }
    }
}
