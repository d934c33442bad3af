/*
 * Captures a serializable record of a type: its names and, for ordinary classes and structs, its
 * public instance properties stored as name and assembly-qualified type strings. One constructor
 * reflects over a loaded Type. The other takes only a name string and leaves the property list
 * empty, for use when no Type could be found.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evmeto.RunbookStudio.Helpers
{
    [Serializable]
    public sealed class BasicPropertyInfo
    {
        /// <summary>
        /// Copies the name and the assembly-qualified type name from a reflected property; a null
        /// property is rejected.
        /// </summary>
        public BasicPropertyInfo(PropertyInfo propertyInfo)
        {
            Ensure.Any.IsNotNull(propertyInfo, nameof(propertyInfo));

            Name = propertyInfo.Name;
            PropertyType = propertyInfo.PropertyType.AssemblyQualifiedName;
        }
        
        /// <summary>
        /// Builds the same record from a name and a Type; an empty name or a null type is rejected.
        /// </summary>
        public BasicPropertyInfo(string name, Type propertyType)
        {
            Name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            PropertyType = Ensure.Any.IsNotNull(propertyType).AssemblyQualifiedName;
        }

        public string Name { get; set; }
        public string PropertyType { get; set; }
    }

    [Serializable]
    public sealed class BasicTypeInfo
    {
        private List<BasicPropertyInfo> _properties;

        /// <summary>
        /// Fallback when no Type is available: AssemblyQualifiedName and DisplayName stay null,
        /// IsGenericType stays false, and Properties stays empty.
        /// </summary>
        public BasicTypeInfo(string typeName)
        {
            Ensure.String.IsNotNullOrEmpty(typeName, nameof(typeName));

            FullName = GetFriendlyTypeName(typeName);
            Name = typeName.Split(".".ToCharArray(), 1, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            HasProperties = false;
        }

        public BasicTypeInfo(Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            AssemblyQualifiedName = type.AssemblyQualifiedName;
            FullName = type.FullName;
            Name = type.Name;
            DisplayName = type.GetFriendlyName();

            IsGenericType = type.IsGenericType;

            // Primitives, enums, strings and every generic type return here, so Properties stays
            // empty and HasProperties stays false.
            if (type.IsPrimitive || type.IsEnum || type.IsGenericType || type == typeof(string))
            {
                //We don't need the rest of this.
                return;
            }

            // Public instance properties, inherited ones included, each become a
            // BasicPropertyInfo.
            var relevantProperties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                         .Select(x => new BasicPropertyInfo(x));

            Properties.Clear();
            Properties.AddRange(relevantProperties);
            HasProperties = Properties.Count > 0;
        }

        public string AssemblyQualifiedName { get; set; }
        public string DisplayName { get; }
        public string FullName { get; set; }
        public bool HasProperties { get; }
        public bool IsGenericType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The list is created on first read, so this getter never returns null, even when the
        /// backing field was never set.
        /// </summary>
        public List<BasicPropertyInfo> Properties => _properties ?? (_properties = new List<BasicPropertyInfo>());

        /// <summary>
        /// Drops everything from the first backtick onward: "List`1" gives "List", and a name
        /// without a backtick comes back unchanged.
        /// </summary>
        public static string GetFriendlyTypeName(string typeName)
        {
            Ensure.String.IsNotNullOrEmpty(typeName, nameof(typeName));

            //Strip out the backtick that comes with a generic type name, since I can't get type details anyway...
            
            var genericIndex = typeName.IndexOf('`');
            if (genericIndex != -1)
            {
                return typeName.Remove(genericIndex);
            }
            else
            {
                return typeName;
            }
        }
    }
}
