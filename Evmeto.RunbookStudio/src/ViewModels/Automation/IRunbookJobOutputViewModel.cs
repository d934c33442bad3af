/*
 * Holds job output as a settable Infragistics rich text document.
 */
using Infragistics.Documents.RichText;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IRunbookJobOutputViewModel
    {
        RichTextDocument JobOutput { get; set; }
        /// <summary>
        /// Dispose is declared here instead of inheriting IDisposable, so a variable of this
        /// interface type cannot sit in a using statement and needs an explicit call.
        /// </summary>
        void Dispose();
    }
}
