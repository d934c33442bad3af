/*
 * String helpers for serialization naming: override names for types and assemblies, stripping
 * assembly details from generic arguments, and a random GUID string.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Utilities
{
    using System;
    using System.Reflection;
    using System.Text.RegularExpressions;

    internal static class StringUtilities
    {
        public static string GenerateRandomString()
        {
            return Guid.NewGuid().ToString();
        }

        public static string OverrideTypeName(Type type)
        {
            // A null FullName, as for generic parameters, gives an empty string. Otherwise this
            // assembly's full name and the model namespace are replaced inside the name.
            return type.FullName?.Replace(Assembly.GetExecutingAssembly().FullName, Resources.AssemblyOverride).Replace(Resources.ModelNamespace,Resources.NamespaceOverride) ?? string.Empty;
        }

        public static string OverrideAssemblyName(Type type)
        {
            EnsureThat.Ensure.Any.IsNotNull(type, nameof(type));

            var assemblyName = type.Assembly.FullName;

            return assemblyName.Equals(Assembly.GetExecutingAssembly().FullName) ? Resources.AssemblyOverride : assemblyName;
        }

        public static string RemoveAssemblyDetailsFromGenericTypeArguments(string allTypeArguments)
        {
            const string typeArgumentWithAssemblyName = @"\[(.*?),.*?Version=.*?\]";
            const string typeArgumentWithoutAssemblyName = @"[$1]";

            return Regex.Replace(allTypeArguments, typeArgumentWithAssemblyName, typeArgumentWithoutAssemblyName);
        }
    }
}
