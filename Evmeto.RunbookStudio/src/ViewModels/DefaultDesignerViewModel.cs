using Evmeto.RunbookStudio.Interfaces;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    ///     View model that is bound to the designer when no documents are loaded
    /// </summary>
    public class DefaultDesignerViewModel : RunbookStudioScreen
    {
        /// <summary>
        /// "Hint" is passed to the base as the screen's name.
        /// </summary>
        public DefaultDesignerViewModel(IMessageService messageService)
            : base(messageService, "Hint")
        {
        }
    }
}
