namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// How a smart activity is finalized into a command activity.
    /// </summary>
    public sealed class FinalizeOptions
    {
        /// <summary>
        /// Gets or sets whether a command activity is returned even when the smart activity cannot be
        /// finalized (no connection, or the module fails); it then holds no smart parameters.
        /// </summary>
        public bool Force { get; set; }

        /// <summary>
        /// Gets or sets whether hashtable and filter expressions are written over several lines.
        /// </summary>
        public bool Splatting { get; set; }
    }
}
