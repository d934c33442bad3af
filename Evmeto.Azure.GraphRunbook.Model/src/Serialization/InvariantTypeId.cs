/*
 * Builds a dictionary key for a type that ignores assembly version, culture and key token. The
 * assembly is reduced to a simple name, and generic type arguments lose their assembly details.
 * Tuple supplies value equality and hashing, so ids built from differently versioned names compare
 * equal.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    using System;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Evmeto.Azure.GraphRunbook.Model.Utilities;

    internal class InvariantTypeId : Tuple<string, string>
    {
        private InvariantTypeId(string invariantAssemblyName, string invariantTypeName)
            : base(invariantAssemblyName, invariantTypeName)
        {
        }

        public static InvariantTypeId Create(AssemblyName assemblyName, string typeName)
        {
            return new InvariantTypeId(GetInvariantAssemblyName(assemblyName), GetInvariantTypeName(typeName));
        }

        /// <summary>
        /// The assembly string is used exactly as given, so it matches ids built from an
        /// AssemblyName only when it is already a simple name.
        /// </summary>
        public static InvariantTypeId Create(string assemblyName, string typeName)
        {
            return new InvariantTypeId(assemblyName, GetInvariantTypeName(typeName));
        }

        private static string GetInvariantAssemblyName(AssemblyName assemblyName)
        {
            return assemblyName.Name;
        }

        private static string GetInvariantTypeName(string fullTypeName)

        {
            return Regex.Replace(fullTypeName, @"^(\S+`\d+\[)(.*)\]$",
                match =>
                {
                    if (!match.Success)
                    {
                        return fullTypeName;
                    }

                    var genericTypeArguments = match.Groups[2].Value;
                    return match.Groups[1] + StringUtilities.RemoveAssemblyDetailsFromGenericTypeArguments(genericTypeArguments) + "]";
                });
        }
    }
}
