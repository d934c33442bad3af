/*
 * Declares the chained calls that describe one discovery parameter; every member except WithOption
 * returns IDiscoveryParameterBuilder, so settings chain.
 */
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Describes a discovery parameter.
    /// </summary>
    public interface IDiscoveryParameterBuilder
    {
        /// <summary>
        /// Defaults to true, so IsOptional() with no argument passes true.
        /// </summary>
        IDiscoveryParameterBuilder IsOptional(bool value = true);

        IDiscoveryParameterBuilder WithDescription(string description);

        IDiscoveryParameterBuilder WithFileBrowser(string filter = null);

        IDiscoveryParameterBuilder WithFolderBrowser();

        /// <summary>
        /// Leads to IOptionBuilder, which only adds or names options.
        /// </summary>
        IOptionBuilder WithOption(object value);

        IDiscoveryParameterBuilder WithOptions(params object[] values);

        IDiscoveryParameterBuilder WithOptions(IEnumerable<object> values);

        IDiscoveryParameterBuilder WithValue(object value);

        IDiscoveryParameterBuilder WithValues(params object[] values);

        IDiscoveryParameterBuilder WithValues(IEnumerable<object> values);
    }
}
