namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Extensions for <see cref="RunbookState"/>. A runbook being edited has both a draft and a
    /// published version.
    /// </summary>
    public static class RunbookStateEx
    {
        /// <summary>
        /// Checks if a runbook in the state has a draft version.
        /// </summary>
        public static bool IsDraftVersionAvailable(this RunbookState value)
        {
            return value == RunbookState.New || value == RunbookState.Edit;
        }

        /// <summary>
        /// Checks if a runbook in the state has a published version.
        /// </summary>
        public static bool IsPublishedVersionAvailable(this RunbookState value)
        {
            return value == RunbookState.Published || value == RunbookState.Edit;
        }
    }
}
