/*
 * Gives view models one place for user feedback: modal message boxes, a status message that clears
 * itself, a busy cursor, clipboard, mail and browser launching, and switching panes on the shell.
 * Every message box goes through ShowMessageBox, which wraps the text in a MessageBoxViewModel,
 * resolves its view through ViewLocator and shows it modally over the active window. Shell
 * operations forward to a shell view model that is fetched lazily from the Splat locator on first
 * use.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;
using Splat;
using Environment = System.Environment;
using MessageBox = System.Windows.MessageBox;

namespace Evmeto.RunbookStudio.Services
{
    public class MessageService : ReactiveObject, IMessageService
    {
        /// <summary>
        /// Resolved on first access rather than in the constructor, so the shell view model only
        /// has to be registered by the time a pane or overlay method is first called.
        /// </summary>
        private readonly Lazy<IShellViewModel> _shell;
        private string _statusMessage;

        public MessageService()
        {
            _shell = new Lazy<IShellViewModel>(() => Splat.Locator.Current.GetService<IShellViewModel>());

            // Clears the status message 10 seconds after each non-empty value, back on the UI
            // thread; the empty string written here is filtered out by WhereNotNullOrEmpty, so the
            // reset does not schedule another clear.
            this.WhenAnyValue(x => x.StatusMessage)
                .WhereNotNullOrEmpty()
                .Delay(TimeSpan.FromSeconds(10))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => StatusMessage = String.Empty);
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { this.RaiseAndSetIfChanged(ref _statusMessage, value); }
        }

        /// <summary>
        /// Sets a wait cursor for the whole application until the returned handle is disposed.
        /// </summary>
        public IDisposable ShowBusyCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            void ResetMouseCursor()
            {
                Mouse.OverrideCursor = null;
            }

            // The current synchronization context is captured so that disposing the handle, even
            // from another thread, posts the cursor reset back to the context that set it.
            return new ContextDisposable(SynchronizationContext.Current, Disposable.Create(ResetMouseCursor));
        }

        public void CopyTextToClipboard(string text)
        {
            EnsureThat.Ensure.String.IsNotNull(text, nameof(text));
            Clipboard.SetText(text);
        }

        public void ActivateMergeConflictsPane()
        {
            _shell.Value.ActivateMergeConflictPane();
        }

        public void ActivateFileChangesViewPane()
        {
            _shell.Value.ActivateFileChangesPane();
        }

        public void ActivateActiveRepositoryPane()
        {
            _shell.Value.ActivateActiveRepositoryPane();
        }

        public IBusyStatus ActivateBusyOverlay(string statusMessage)
        {
            return new BusyOverlay(_shell.Value, statusMessage);
        }

        public void ActivateTaskScreen(IRunbookStudioScreen designer)
        {
            _shell.Value.ActivateTaskScreen(designer);
        }

        /// <summary>
        /// Opens the mail client with the address, subject and body.  Line breaks and spaces in the link are percent-encoded
        /// </summary>
        public void SendEmail(string address, string subject, string body)
        {
            // The replacements run over the whole assembled link, so the address and subject are
            // encoded the same way as the body; for example "a b" becomes "a%20b".
            Process.Start(("mailto:" +address+ "?Subject="+subject+"&Body="+body).Replace(Environment.NewLine, "%0D%0A").Replace(" ", "%20"));
        }

        public void ShowBrowser(Uri uri)
        {
            EnsureThat.Ensure.Any.IsNotNull(uri, nameof(uri));
            Process.Start(uri.AbsoluteUri);
        }

        /// <summary>
        /// A RunbookStudioException is routed through HandleError; any other exception shows its
        /// Message as a plain error.
        /// </summary>
        public void ShowError(Exception exception)
        {
            EnsureThat.Ensure.Any.IsNotNull(exception, nameof(exception));
            if (exception is RunbookStudioException rse)
            {
                HandleError(rse);
                return;
            }

            ShowError(exception.Message);
        }

        public void HandleError(RunbookStudioException exception)
        {
            Ensure.Any.IsNotNull(exception, nameof(exception));
            ShowError(exception.Message);
        }

        public void ShowError(string message)
        {
            ShowMessageBox(message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public void ShowInfo(string message)
        {
            ShowMessageBox(message, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void ShowStatusMessage(string message)
        {
            StatusMessage = message;
        }

        public void ShowWarning(string message)
        {
            ShowMessageBox(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public MessageBoxResult ShowYesNoCancel(string message)
        {
            var result = ShowMessageBox(message, "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            // A dialog closed without confirming yields None, which is reported as Cancel so
            // callers only ever see Yes, No or Cancel.
            return result == MessageBoxResult.None
                ? MessageBoxResult.Cancel
                : result;
        }

        public MessageBoxResult ShowYesOrNo(string message)
        {
            var result = ShowMessageBox(message, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Same as ShowYesNoCancel, but an unconfirmed dialog counts as No.
            return result == MessageBoxResult.None
                ? MessageBoxResult.No
                : result;
        }

        /// <summary>
        /// Picks the owner for a modal dialog: the application window whose handle matches the
        /// Win32 active window, or the main window when no window is active or none matches.
        /// </summary>
        private static Window GetOwnerWindow()
        {
            var handle = SafeNativeMethods.GetActiveWindow();
            if (handle == IntPtr.Zero)
            {
                return Application.Current.MainWindow;
            }

            return Application.Current.Windows
                .OfType<Window>()
                .SingleOrDefault(window => new WindowInteropHelper(window).Handle == handle) ?? Application.Current.MainWindow;
        }

        /// <summary>
        /// Sets the view model on the view before checking its type, and throws
        /// InvalidOperationException when the view is not a Window, which ShowDialog turns into an
        /// error message.
        /// </summary>
        private static Window ResolveView(object viewModel)
        {
            // Exception thrown here if ViewLocator can't resolve a view
            var view = ViewLocator.Current.ResolveView(viewModel);
            view.ViewModel = viewModel;

            if (!(view is Window window))
            {
                throw new InvalidOperationException("The view is not a window.");
            }

            return window;
        }

        /// <summary>
        /// Returns the window's DialogResult, or null when the view could not be resolved or shown;
        /// that failure is reported through ShowError instead of propagating to the caller.
        /// </summary>
        private bool? ShowDialog(IDialogViewModel viewModel)
        {
            EnsureArg.IsNotNull(viewModel, nameof(viewModel));

            try
            {
                var view = ResolveView(viewModel);
                view.Owner = GetOwnerWindow();
                return view.ShowDialog();
            }
            catch (InvalidOperationException exception)
            {
                ShowError(exception.Message);
                return null;
            }
        }

        private MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            // MessageBoxes can be triggered from kicked off from tasks, so may
            // not happen on the main thread
            Mouse.OverrideCursor = null;

            // Only a true DialogResult returns the button chosen in the view model; false or null
            // gives None, which the confirm methods map to their negative answer.
            var messageBox = new MessageBoxViewModel(message, caption, buttons, image);
            return ShowDialog(messageBox) == true
                ? messageBox.Result
                : MessageBoxResult.None;
        }
    }
}
