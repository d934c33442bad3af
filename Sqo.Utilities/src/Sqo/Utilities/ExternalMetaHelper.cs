/*
 * Maps a member to its backing field name, preferring a reflected field, then a resolved name, and
 * throwing when neither is found.
 */
using System.Reflection;
using Sqo.Exceptions;

namespace Sqo.Utilities
{
    public static class ExternalMetaHelper
    {
         public static string GetBackingField(MemberInfo mi)
        {
            FieldInfo fi = BackingFieldFinder.GetBackingField(mi as PropertyInfo);
            if (fi != null)
                return fi.Name;
            string name = MemberNameResolver.GetBackingFieldName(mi);
            if (name != null)
                return name;
              
            // Reached only when both lookups return null.
            throw new SiaqodbException(StringLookup.AUTO_PROPERTY_EXCEPTION);
        }
    }
}
