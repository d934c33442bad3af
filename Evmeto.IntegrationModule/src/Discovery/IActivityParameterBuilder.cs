/*
 * Declares the chained calls that describe one activity parameter; every member except WithOption
 * returns IActivityParameterBuilder, so settings chain.
 */
using System;
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Describes a parameter of the activity.
    /// </summary>
    public interface IActivityParameterBuilder
    {
        /// <summary>
        /// Each flag setter here defaults its argument to true, so a call with no argument passes
        /// true.
        /// </summary>
        IActivityParameterBuilder AllowEmptyString(bool value = true);

        IActivityParameterBuilder AllowNull(bool value = true);

        IActivityParameterBuilder IsDynamic(bool value = true);

        IActivityParameterBuilder IsMandatory(bool value = true);

        IActivityParameterBuilder IsSecure(bool value = true);

        IActivityParameterBuilder WithDataType(Type type);

        IActivityParameterBuilder WithDefaultValue(object value);

        IActivityParameterBuilder WithDescription(string value);

        IActivityParameterBuilder WithDisplayName(string value);

        /// <summary>
        /// Leads to IOptionBuilder, which only adds or names options, so no parameter setting can
        /// follow.
        /// </summary>
        IOptionBuilder WithOption(object value);

        IActivityParameterBuilder WithOptions(params object[] values);

        IActivityParameterBuilder WithOptions(IEnumerable<object> values);

        IActivityParameterBuilder WithTag(string value);

        IActivityParameterBuilder WithValues(params object[] values);

        IActivityParameterBuilder WithValues(IEnumerable<object> values);
    }
}
