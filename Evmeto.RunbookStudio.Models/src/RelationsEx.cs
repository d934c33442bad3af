using System;
using System.Text.RegularExpressions;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Extensions for <see cref="Relations"/>, the comparisons a smart activity filter offers.
    /// </summary>
    public static class RelationsEx
    {
        private const Relations Equality = Relations.EqualTo | Relations.NotEqualTo;

        private const Relations TextRelations = Equality | Relations.Matches | Relations.DoesNotMatch |
                                                Relations.StartsWith | Relations.EndsWith |
                                                Relations.Contains | Relations.DoesNotContain;

        private const Relations NumberRelations = Equality | Relations.LessThan | Relations.LessThanOrEqualTo |
                                                  Relations.GreaterThan | Relations.GreaterThanOrEqualTo;

        private const Relations TimeRelations = Equality | Relations.Before | Relations.After;

        /// <summary>
        /// Gets the name shown to the user: DoesNotContain gives "does not contain".
        /// </summary>
        public static string GetFriendlyName(this Relations value)
        {
            return Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
        }

        /// <summary>
        /// Gets the relation a new filter condition starts with: the lowest one of the set, so
        /// EqualTo whenever it is offered. An empty set gives EqualTo.
        /// </summary>
        public static Relations GetDefault(this Relations value)
        {
            var lowest = (int)value & -(int)value;
            return lowest == 0 ? Relations.EqualTo : (Relations)lowest;
        }

        /// <summary>
        /// Gets the relations that filters on values of the type offer: text comparisons for
        /// strings, ordering for numbers, before and after for times, and equality for the rest.
        /// </summary>
        public static Relations SelectFilterRelations(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                return TextRelations;
            }

            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                return TimeRelations;
            }

            return !type.IsEnum && type.IsNumericType() ? NumberRelations : Equality;
        }
    }
}
