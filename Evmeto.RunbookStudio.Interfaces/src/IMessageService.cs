/*
 * User-facing messaging: errors, warnings, info and status text, yes/no prompts returning WPF
 * MessageBoxResult, busy overlays and cursors, browser, clipboard, email, and activation of task
 * screens and panes.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;
    using System.Windows;

    public interface IMessageService
    {
        /// <summary>
        /// Returns a handle whose status text can be changed while the overlay is up; disposing the
        /// handle releases it.
        /// </summary>
        IBusyStatus ActivateBusyOverlay(string statusMessage);

        /// <summary>
        /// The returned IDisposable scopes the busy cursor, so callers can wrap work in a using
        /// block.
        /// </summary>
        IDisposable ShowBusyCursor();
        void ShowBrowser(Uri uri);
        void ShowError(Exception exception);
        void ShowError(string message);
        void ShowInfo(string message);
        void ShowStatusMessage(string message);
        void ShowWarning(string message);
        MessageBoxResult ShowYesNoCancel(string message);
        MessageBoxResult ShowYesOrNo(string message);
        void ActivateTaskScreen(IRunbookStudioScreen designer);
        void CopyTextToClipboard(string text);
        void ActivateMergeConflictsPane();
        void ActivateFileChangesViewPane();
        void ActivateActiveRepositoryPane();
        void SendEmail(string address, string subject, string body);

        string StatusMessage { get; }
    }
}
