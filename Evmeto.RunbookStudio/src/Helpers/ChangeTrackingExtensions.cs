/*
 * Reports whether a named property of a change-tracking object counts for change tracking. It
 * does, unless the property cannot be found or carries the NoChangeTracking attribute.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class ChangeTrackingExtensions
    {
        [SuppressMessage("Microsoft.Design", "U2U1052:DontAccessMatchingMembers",
            Justification = "False positive on EnsureThat call")]
        public static bool IsTracked(this IChangeTracking source, string propertyName)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            // The lookup uses the runtime type and matches public properties by exact,
            // case-sensitive name. An unknown name yields false instead of an error.
            var property = source.GetType().GetProperty(propertyName);
            if (property == null)
            {
                return false;
            }

            return !property.IsAttributeDefined<NoChangeTracking>();
        }
    }
}
