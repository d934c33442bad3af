namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Describes one option of a parameter or filter.
    /// </summary>
    public interface IOptionBuilder
    {
        /// <summary>
        /// Sets the name the option is shown with.
        /// </summary>
        IOptionBuilder WithDisplayName(string displayName);

        /// <summary>
        /// Adds another option to the same parameter or filter.
        /// </summary>
        IOptionBuilder WithOption(object value);
    }
}
