/*
 * Type-inspection helpers that classify CLR and PowerShell types: which accept a constant value,
 * which are numeric, integer or floating, which support relational operators, and what default or
 * allowed values a type offers. Some checks build on others. IsRelationOperatorsSupported
 * delegates to IsNumericType, and IsConstantValueDataSourceSupported uses IsNullable to unwrap
 * Nullable<T>. Ensure rejects a null type in most methods. The alias table is a static read-only
 * dictionary shared by every GetAlias call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using EnsureThat;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Maps built-in types to their C# keywords; any type not listed, such as DateTime, falls
        /// back to Type.Name in GetAlias.
        /// </summary>
        private static readonly Dictionary<Type, string> Aliases = new Dictionary<Type, string>
        {
            {typeof (byte), "byte"},
            {typeof (sbyte), "sbyte"},
            {typeof (short), "short"},
            {typeof (ushort), "ushort"},
            {typeof (int), "int"},
            {typeof (uint), "uint"},
            {typeof (long), "long"},
            {typeof (ulong), "ulong"},
            {typeof (float), "float"},
            {typeof (double), "double"},
            {typeof (decimal), "decimal"},
            {typeof (object), "object"},
            {typeof (bool), "bool"},
            {typeof (char), "char"},
            {typeof (string), "string"},
            {typeof (void), "void"}
        };

        /// <summary>
        /// Null and byte[] (raw binary data) are rejected first, before an array is unwrapped below.
        /// </summary>
        public static bool IsConstantValueDataSourceSupported(this Type type)
        {
            // byte[] must be caught here because unwrapping it below would yield byte, a
            // primitive, and the method would then return true.
            if (null == type || typeof (byte[]) == type)
            {
                return false;
            }

            // Only one level is unwrapped: int[] is checked as int, but int[][] becomes int[],
            // which matches none of the tests below and yields false.
            if (type.IsArray)
            {
                type = type.GetElementType();
            }

            // This also covers arrays of nullables: int?[] becomes int? above and then int here,
            // so it is accepted.
            if (type.IsNullable())
            {
                type = Nullable.GetUnderlyingType(type);
            }

            // Enums are not primitive, so an enum type falls through to false; char and bool are
            // primitive and pass.
            if (type?.IsPrimitive == true ||
                type == typeof (string) ||
                type == typeof (decimal) ||
                type == typeof (SwitchParameter) ||
                type == typeof (object) ||
                type == typeof (PSObject) ||
                type == typeof (DateTime) ||
                type == typeof (TimeSpan))
            {
                return true;
            }

            return false;
        }

        public static string GetAlias(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            string alias;
            // Lookup is by exact Type, so typeof(int?) is not found and yields its Type.Name,
            // "Nullable`1".
            if (!Aliases.TryGetValue(type, out alias))
            {
                return type.Name;
            }

            return alias;
        }

        public static bool IsBooleanType(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // SwitchParameter counts as boolean alongside bool; bool? does not match either
            // comparison.
            return type == typeof (bool) || type == typeof (SwitchParameter);
        }

        /// <summary>
        /// Determines if type is nullable.
        /// </summary>
        public static bool IsNullable(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof (Nullable<>);
        }

        public static bool IsRelationOperatorsSupported(this Type type)
        {
            // There is no null check here; a null type reaches Ensure inside IsNumericType and
            // throws there. Type.GetTypeCode returns Object for int? or DateTime?, so nullable
            // types are not supported.
            return IsNumericType(type) ||
                   typeof (DateTime) == type || typeof (TimeSpan) == type || typeof (DateTimeOffset) == type;
        }

        public static bool IsNumericType(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // Type.GetTypeCode reports an enum's underlying code, so an int-backed enum counts as
            // numeric; Char and Boolean are excluded even though they are primitive.
            TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsFloatingType(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // Decimal is grouped with Double and Single, so floating here means any non-integer
            // numeric type.
            TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsIntegerType(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // Together with IsFloatingType this splits the eleven codes accepted by IsNumericType
            // into eight integer and three floating ones.
            TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return true;
                default:
                    return false;
            }
        }

        public static object GetDefaultValue(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // Checked before the value-type branch, which would otherwise return a default
            // SwitchParameter instance; callers get a boxed bool false instead.
            if (type == typeof (SwitchParameter))
            {
                return false;
            }

            // Dates default to the current UTC time passed through TrimMilliseconds rather than to
            // MinValue, so the result changes from call to call.
            if (type == typeof (DateTime))
            {
                return DateTime.UtcNow.TrimMilliseconds();
            }

            if (type == typeof (DateTimeOffset))
            {
                return DateTimeOffset.UtcNow.TrimMilliseconds();
            }

            // Other structs, including enums and Nullable<T>, go through Activator.CreateInstance:
            // int gives 0, an enum gives its zero value, and int? gives null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }

        /// <summary>
        /// Gets a set of allowed values for the specified type.
        /// </summary>
        /// <param name="type">Type of the parameter.</param>
        /// <returns>Set of allowed values.</returns>
        public static IEnumerable<object> GetAllowedValues(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // Enum members are returned as name strings, not enum values; types other than an enum
            // or bool, including bool?, get an empty sequence, never null.
            if (type.IsEnum)
            {
                return Enum.GetNames(type);
            }

            if (type == typeof (bool))
            {
                return new List<object> {true, false};
            }

            return Array.Empty<object>();
        }

        public static bool IsSafeToConvertTo(this object value, Type destinationType)
        {
            Ensure.Any.IsNotNull(destinationType, nameof(destinationType));

            // A null value fits only reference-type destinations; int? is a value type, so null to
            // int? reports false.
            if (value == null)
            {
                return !destinationType.IsValueType;
            }

            // Two converters are asked in turn, and either one answering yes is enough. For "5" to
            // int, the string's converter cannot convert to int, but Int32Converter can convert
            // from string. Only capability is checked, so "abc" to int passes as well.
            TypeConverter valueConverter = TypeDescriptor.GetConverter(value);
            if (valueConverter.CanConvertTo(destinationType))
            {
                return true;
            }

            TypeConverter destinationConverter = TypeDescriptor.GetConverter(destinationType);
            if (destinationConverter.CanConvertFrom(value.GetType()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the name of the type, if the type is generic, returns the name of the generic type
        /// e.g for MyClass<T1,T2>, returns MyClass<T1,T2>
        /// </summary>
        public static string GetFriendlyName(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            string friendlyName = type.Name;
            if (type.IsGenericType)
            {
                // Generic names carry an arity suffix such as List`1, which is cut at the
                // backtick; arguments are formatted recursively, so Dictionary<string, List<int>>
                // becomes Dictionary<String, List<Int32>>.
                int iBacktick = friendlyName.IndexOf('`');
                if (iBacktick > 0)
                {
                    friendlyName = friendlyName.Remove(iBacktick);
                }

                IEnumerable<string> typeArguments = type.GetGenericArguments().Select(x => GetFriendlyName(x));
                friendlyName += "<" + string.Join(", ", typeArguments) + ">";
            }

            return friendlyName;
        }

        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, ReflectionTypeLoadException.Types holds null for
                // each failure; filtering those out leaves only the types that did load.
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
