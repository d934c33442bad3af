/*
 * Holds the state that a message box dialog view binds to. The constructor checks the text, maps
 * the WPF button set to which buttons show and to the default button's label and result, and maps
 * the image kind to a relative icon path. Three commands then record the chosen MessageBoxResult
 * in Result and close the dialog through DialogResult: true for Default and No, false for Cancel.
 * Result is written before DialogResult, so anything that reacts to DialogResult's change
 * notification already reads the final choice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Windows;
using EnsureThat;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public sealed class MessageBoxViewModel : ReactiveObject, IDialogViewModel, IDisposable
    {
        private bool? _dialogResult;

        public MessageBoxViewModel(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Message = Ensure.String.IsNotNullOrEmpty(message, nameof(message));
            Caption = Ensure.String.IsNotNullOrEmpty(caption, nameof(caption));

            Result = MessageBoxResult.None;
            // This is a preset label. Each of the four handled button sets overwrites it below, so
            // it only survives for a value outside them; in that case DefaultResult keeps its enum
            // default and every Show or Hide flag stays false.
            DefaultButtonText = button == MessageBoxButton.YesNo ? "Yes" : "OK";

            switch (button)
            {
                case MessageBoxButton.OK:
                    DefaultButtonText = "OK";
                    DefaultResult = MessageBoxResult.OK;
                    ShowCancelInTitleBar = true;
                    ShowCancelButton = false;
                    ShowNoButton = false;
                    HideCloseButton = false;
                    break;
                case MessageBoxButton.OKCancel:
                    DefaultButtonText = "OK";
                    DefaultResult = MessageBoxResult.OK;
                    ShowCancelInTitleBar = true;
                    ShowCancelButton = true;
                    ShowNoButton = false;
                    HideCloseButton = false;
                    break;
                // Yes/No has no cancel path: the title bar cancel and the cancel button are off
                // and the close button is hidden, leaving only Yes or No.
                case MessageBoxButton.YesNo:
                    DefaultButtonText = "Yes";
                    DefaultResult = MessageBoxResult.Yes;
                    ShowCancelInTitleBar = false;
                    ShowCancelButton = false;
                    ShowNoButton = true;
                    HideCloseButton = true;
                    break;
                case MessageBoxButton.YesNoCancel:
                    DefaultButtonText = "Yes";
                    DefaultResult = MessageBoxResult.Yes;
                    ShowCancelInTitleBar = true;
                    ShowCancelButton = true;
                    ShowNoButton = true;
                    HideCloseButton = false;
                    break;
            }

            // In WPF, Error and Stop share Hand's value, Information shares Asterisk's, and
            // Warning shares Exclamation's, so those aliases match these cases too. None, or any
            // other value, leaves IconUri null.
            switch (image)
            {
                case MessageBoxImage.Hand:
                    IconUri = new Uri("/Images/MessageBox_Error_32x32.png", UriKind.Relative);
                    break;
                case MessageBoxImage.Asterisk:
                    IconUri = new Uri("/Images/MessageBox_Information_32x32.png", UriKind.Relative);
                    break;
                case MessageBoxImage.Question:
                    IconUri = new Uri("/Images/MessageBox_Question_32x32.png", UriKind.Relative);
                    break;
                case MessageBoxImage.Exclamation:
                    IconUri = new Uri("/Images/MessageBox_Warning_32x32.png", UriKind.Relative);
                    break;
                default:
                    break;
            }

            // Reports DefaultResult, which is OK or Yes depending on the button set, together with
            // a positive dialog result.
            Default = ReactiveCommand.Create(() =>
            {
                Result = DefaultResult;
                DialogResult = true;
            });

            No = ReactiveCommand.Create(() =>
            {
                Result = MessageBoxResult.No;
                DialogResult = true;
            });

            Cancel = ReactiveCommand.Create(() =>
            {
                Result = MessageBoxResult.Cancel;
                DialogResult = false;
            });
        }
        
        public MessageBoxResult DefaultResult { get; }
        public ReactiveCommand<Unit, Unit> Default { get; }
        public ReactiveCommand<Unit, Unit> Cancel { get; }
        public ReactiveCommand<Unit, Unit> No { get; }
        public Uri IconUri { get; }
        public string DefaultButtonText { get; }
        public bool ShowCancelInTitleBar { get; }
        public bool ShowCancelButton { get; }
        public bool ShowNoButton { get; }
        public bool HideCloseButton { get; }
        public string Caption { get; }
        public string Message { get; }
        public MessageBoxResult Result { get; private set; }

        /// <summary>
        /// Stays null until a command runs. This is the only property here that raises change
        /// notification, so it is the one to observe to know when the dialog closes.
        /// </summary>
        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        public void Dispose()
        {
        }
    }
}
