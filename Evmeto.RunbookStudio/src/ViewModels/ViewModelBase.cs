/*
 * Base view model that gives subclasses short helpers for user feedback, each forwarding to the
 * IMessageService passed to the constructor.
 */
using System;
using System.Windows;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class ViewModelBase : ReactiveObject
    {
        private readonly IMessageService _messageService;

        protected ViewModelBase(IMessageService messageService)
        {
            _messageService = messageService;
        }

        /// <summary>
        /// The returned handle comes from the service; callers keep it and dispose it when the busy
        /// period ends, as they do with ShowBusyOverlay.
        /// </summary>
        protected IDisposable ShowBusyCursor()
        {
            return _messageService.ShowBusyCursor();
        }

        protected IDisposable ShowBusyOverlay(string message)
        {
            return _messageService.ActivateBusyOverlay(message);
        }

        /// <summary>
        /// Rejects a null exception, then shows only its Message; the exception type and stack
        /// trace are not passed on.
        /// </summary>
        protected void ShowError(Exception e)
        {
            EnsureThat.Ensure.Any.IsNotNull(e, nameof(e));
            _messageService.ShowError(e.Message);
        }

        protected void ShowError(string message)
        {
            _messageService.ShowError(message);
        }

        protected void ShowInfo(string message)
        {
            _messageService.ShowInfo(message);
        }

        protected void ShowStatusMessage(string message)
        {
            _messageService.ShowStatusMessage(message);
        }

        protected void ShowWarning(string message)
        {
            _messageService.ShowWarning(message);
        }

        /// <summary>
        /// Returns the service's MessageBoxResult so callers can branch on Yes or No.
        /// </summary>
        protected MessageBoxResult ShowYesOrNo(string message)
        {
            return _messageService.ShowYesOrNo(message);
        }

        protected MessageBoxResult ShowYesNoCancel(string message)
        {
            return _messageService.ShowYesNoCancel(message);
        }
    }
}
