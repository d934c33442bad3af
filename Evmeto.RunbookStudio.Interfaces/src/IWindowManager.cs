/*
 * Shows a view model as a modal dialog, a window or a popup, each with optional context and
 * settings.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System.Collections.Generic;

    public interface IWindowManager
    {
        /// <summary>
        /// Only the dialog form returns a result, as a nullable bool.
        /// </summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
