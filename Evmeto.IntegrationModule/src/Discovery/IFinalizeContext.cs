using System;
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// What a discovery gateway is given to finalize an activity: the values the user set, and the
    /// command the activity becomes.
    /// </summary>
    public interface IFinalizeContext
    {
        /// <summary>
        /// Gets the name of the command the activity becomes.
        /// </summary>
        string ActivityName { get; }

        /// <summary>
        /// Gets the values of the discovery parameters, by id.
        /// </summary>
        IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Gets whether parameters are written spread over several lines.
        /// </summary>
        bool IsSplattingEnabled { get; }

        /// <summary>
        /// Renders the filters that are set as a PowerShell array expression.
        /// </summary>
        string GenerateFilterExpression(IFormatProvider formatProvider);

        bool IsFilterSet(string id);

        bool IsParameterSet(string id);

        IEnumerable<string> ListFiltersThatAreSet();

        IEnumerable<string> ListParametersThatAreSet();

        /// <summary>
        /// Chooses the command's parameter set; "Default" names the set for all parameters.
        /// </summary>
        ICommandActivityBuilder UseParameterSet(string name);
    }
}
