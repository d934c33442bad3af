using System;
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// What a discovery gateway is given to design an activity.
    /// </summary>
    public interface IDesignContext
    {
        /// <summary>
        /// Gets or sets the name of the activity being designed.
        /// </summary>
        string ActivityName { get; set; }

        /// <summary>
        /// Gets or sets the name of the property whose change triggered the design.
        /// </summary>
        string ChangedProperty { get; set; }

        /// <summary>
        /// Gets the current values of the discovery parameters, by id.
        /// </summary>
        IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Adds a discovery parameter, whose value shapes the rest of the design.
        /// </summary>
        IDiscoveryParameterBuilder AddDiscovery(string id);

        /// <summary>
        /// Adds a filter.
        /// </summary>
        IActivityFilterBuilder AddFilter(string id);

        /// <summary>
        /// Adds an output property.
        /// </summary>
        IActivityOutputBuilder AddOutput(string id);

        /// <summary>
        /// Adds a type the activity outputs.
        /// </summary>
        IDesignContext AddOutputType(Type type);

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        IActivityParameterBuilder AddParameter(string id);

        /// <summary>
        /// Tells whether the property of this name triggered the design.
        /// </summary>
        bool HasPropertyChanged(string name);
    }
}
