using Evmeto.RunbookStudio.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Extension methods for the <see cref="ConditionOperator"/> enum.
    /// </summary>
    public static class ConditionOperatorEx
    {
        /// <summary>
        /// Filters a collection of <see cref="ConditionOperator"/> to include only those that are
        /// supported for operands of the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="items">The collection to filter.</param>
        /// <param name="dataType">The <see cref="Type"/>.</param>
        /// <returns>
        /// The filtered collection.
        /// </returns>
        public static IEnumerable<ConditionOperator> GetSupportedTypes(
            this IEnumerable<ConditionOperator> items,
            Type dataType)
        {
            EnsureThat.Ensure.Any.IsNotNull(items, nameof(items));
            EnsureThat.Ensure.Any.IsNotNull(dataType, nameof(dataType));

            // Filtering is lazy, so the type check runs only as the result is enumerated.
            return items.Where(x => IsTypeSupported(x, dataType));
        }

        /// <summary>
        /// Checks whether the operator is supported for operands of this Type.
        /// </summary>
        /// <param name="conditionOperator">The operator.</param>
        /// <param name="dataType">The Type containing the data.</param>
        /// <returns>True if the comparison is supported; otherwise, False.</returns>
        public static bool IsTypeSupported(this ConditionOperator conditionOperator, Type dataType)
        {
            // dataType is checked even for operators that ignore it, so a null type always throws.
            EnsureThat.Ensure.Any.IsNotNull(dataType, nameof(dataType));

            switch (conditionOperator)
            {
                // Equality is allowed for any operand type.
                case ConditionOperator.EqualTo:
                case ConditionOperator.NotEqualTo:
                    return true;
                case ConditionOperator.Like:
                case ConditionOperator.NotLike:
                case ConditionOperator.Match:
                case ConditionOperator.NotMatch:
                    // Only an exact string type passes; subtypes and nullable wrappers are
                    // rejected.
                    return typeof(string) == dataType;
                case ConditionOperator.GreaterThan:
                case ConditionOperator.LessThan:
                case ConditionOperator.GreaterThanOrEqual:
                case ConditionOperator.LessThanOrEqual:
                    // Ordering operators are limited to types that the extension reports as
                    // comparable.
                    return dataType.IsRelationOperatorsSupported();
                default:
                    // Operators not listed above, including values added to the enum later, are
                    // unsupported until a case is added.
                    return false;
            }
        }
    }
}
