using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The smart connections written to or read from an export file.
    /// </summary>
    public sealed class SmartConnectionExport
    {
        /// <summary>
        /// Gets the connections.
        /// </summary>
        public List<SmartConnection> Connections { get; } = new List<SmartConnection>();
    }
}
