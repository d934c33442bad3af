/*
 * Choices for treating an imported item that clashes with an existing one, as taken by
 * IConnectionService.ImportConnections. Each member carries a Description label for display.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Services.Core
{
    public enum DuplicateHandling
    {
        /// <summary>
        /// The label differs from the member name: Skip is shown as "Ignore".
        /// </summary>
        [Description("Ignore")]
        Skip,
        
        [Description("Overwrite")]
        Overwrite,
        
        [Description("New name")]
        NewName
    }
}
