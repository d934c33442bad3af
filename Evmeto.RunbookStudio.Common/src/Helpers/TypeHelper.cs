using System;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Common.Helpers
{
    /// <summary>
    /// Resolves the type names stored in runbooks and module data to types, and creates
    /// instances of types found at run time.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// The type named, with a nullable type unwrapped to its underlying type, so
        /// "System.Nullable`1[System.Int32]" gives int. Null, empty or unknown names give null.
        /// </summary>
        public static Type GetUnderlyingTypeFromName(this string typeName)
        {
            Type type = FindType(typeName);
            return type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
        }

        /// <summary>
        /// A short display name for a type name: the friendly name of a known type (List&lt;String&gt;),
        /// otherwise the name without its namespace and assembly.
        /// </summary>
        public static string ParseTypeName(this string typeName)
        {
            if (typeName.IsNullOrEmpty())
            {
                return typeName;
            }

            Type type = FindType(typeName);
            if (type != null)
            {
                return type.GetFriendlyName();
            }

            string name = typeName.Split(',')[0].Trim();
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Creates an instance through the type's public parameterless constructor.
        /// </summary>
        public static object CreateInstance(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Type.GetType finds assembly-qualified names and types of mscorlib. A plain full name
        /// of another assembly, such as System.Management.Automation.PSCredential, is looked up
        /// in the assemblies already loaded.
        /// </summary>
        private static Type FindType(string typeName)
        {
            if (typeName.IsNullOrEmpty())
            {
                return null;
            }

            Type type = Type.GetType(typeName, false, true);
            if (type != null || typeName.Contains(","))
            {
                return type;
            }

            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(x => x.GetType(typeName, false, true))
                .FirstOrDefault(x => x != null);
        }
    }
}
