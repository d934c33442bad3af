/*
 * Declares the chained calls that describe one activity filter; every member except WithOption
 * returns IActivityFilterBuilder, so settings chain.
 */
using System;
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Describes a filter of the activity.
    /// </summary>
    public interface IActivityFilterBuilder
    {
        IActivityFilterBuilder WithDataType(Type type);

        IActivityFilterBuilder WithDisplayName(string value);

        IActivityFilterBuilder WithIgnoreCase();

        IActivityFilterBuilder WithOperators(FilterOperator value);

        /// <summary>
        /// Leads to IOptionBuilder, which only adds or names options, so no filter setting can
        /// follow.
        /// </summary>
        IOptionBuilder WithOption(object value);

        IActivityFilterBuilder WithOptions(params object[] values);

        IActivityFilterBuilder WithOptions(IEnumerable<object> values);

        IActivityFilterBuilder WithValues(IEnumerable<object> values);
    }
}
