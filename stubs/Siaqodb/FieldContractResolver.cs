// Stand-in for Siaqodb (not served by any registry here): objects are stored as their fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Sqo.Attributes;

namespace Sqo
{
    /// <summary>
    /// Writes and reads an object as its instance fields, public or not, through its whole class
    /// hierarchy, leaving out [Ignore], [NonSerialized] and delegate (event) fields and the OID,
    /// which the store keeps apart. Objects are
    /// made by their parameterless constructor, or without one when the type has none.
    /// </summary>
    internal sealed class FieldContractResolver : DefaultContractResolver
    {
        private static readonly Regex BackingField = new Regex("^<(.+)>k__BackingField$");

        /// <summary>
        /// The fields the store keeps for a type; a field hidden by one of the same name lower
        /// in the hierarchy is left out.
        /// </summary>
        internal static IEnumerable<FieldInfo> StoredFields(Type type)
        {
            var names = new HashSet<string>();
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType) && field.Name != "<OID>k__BackingField"
                        && !IsMarked<IgnoreAttribute>(field) && names.Add(field.Name))
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>
        /// True when the field, or the auto-property whose backing field it is, has the attribute.
        /// </summary>
        internal static bool IsMarked<TAttribute>(FieldInfo field) where TAttribute : Attribute
        {
            if (field.IsDefined(typeof(TAttribute), false))
            {
                return true;
            }

            var match = BackingField.Match(field.Name);
            var property = match.Success
                ? field.DeclaringType.GetProperty(match.Groups[1].Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                : null;
            return property?.IsDefined(typeof(TAttribute), true) == true;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return StoredFields(objectType).Cast<MemberInfo>().ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.PropertyName = member.Name;
            property.ValueProvider = new ReflectionValueProvider(member);
            property.Readable = true;
            property.Writable = true;
            property.Ignored = false;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            contract.OverrideCreator = null;
            contract.CreatorParameters.Clear();
            contract.DefaultCreatorNonPublic = false;
            contract.DefaultCreator = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? () => Activator.CreateInstance(objectType, true)
                : (Func<object>) (() => FormatterServices.GetUninitializedObject(objectType));
            return contract;
        }
    }
}
