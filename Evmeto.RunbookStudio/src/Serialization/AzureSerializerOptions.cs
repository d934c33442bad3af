namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class AzureSerializerOptions
    {
        /// <summary>
        /// Shared default applied to both the link and activity stroke colors until overridden.
        /// </summary>
        private const string DefaultStrokeColor = "#FF0070C0";

        /// <summary>
        /// Gets or sets a value indicating whether to force save as graphical, discarding custom properties.
        /// </summary>
        public bool Force { get; set; }

        /// <summary>
        /// Gets or set the default stroke color to use for activity badge links.
        /// </summary>
        public string LinkStrokeColor { get; set; } = DefaultStrokeColor;

        /// <summary>
        /// Gets or set the default stroke color to use for activity toolsets.
        /// </summary>
        public string ActivityStrokeColor { get; set; } = DefaultStrokeColor;
    }
}
