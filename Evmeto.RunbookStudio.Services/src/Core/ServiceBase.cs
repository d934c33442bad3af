/*
 * Gives derived services a shared way to run work on the thread pool behind a busy overlay, and to
 * show errors, information, warnings and yes/no questions. All of these go through the injected
 * message service.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Services.Core
{
    public abstract class ServiceBase :ReactiveObject, IDisposable
    {
        private readonly IMessageService _messageService;

        protected ServiceBase(IMessageService messageService)
        {
            _messageService = Ensure.Any.IsNotNull(messageService);
        }

        public void Dispose()
        {
            // Runs the disposing path and suppresses finalization; subclasses release their
            // resources by overriding Dispose(bool), which does nothing here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected async Task<TResult> RunTask<TResult>(Func<Task<TResult>> task, string message)
        {
            // Runs the delegate on the thread pool while the overlay is held; the using block
            // disposes the overlay whether the work finishes or throws, and any exception still
            // reaches the caller.
            using (ShowBusyOverlay(message))
            {
                return await Task.Run(task);
            }
        }

        protected async Task<TResult> RunTask<TResult>(Func<TResult> task, string message)
        {
            using (ShowBusyOverlay(message))
            {
                return await Task.Run(task);
            }
        }

        protected async Task RunTask(Action task, string message)
        {
            using (ShowBusyOverlay(message))
            {
                await Task.Run(task);
            }
        }

        protected IDisposable ShowBusyOverlay(string busyStatus = null)
        {
            // Callers hold the returned disposable for as long as the overlay should stay, as the
            // RunTask overloads do with using.
            return _messageService.ActivateBusyOverlay(busyStatus);
        }

        protected void ShowError(string message)
        {
            _messageService.ShowError(message);
        }

        protected void ShowInfo(string message)
        {
            _messageService.ShowInfo(message);
        }

        protected void ShowWarning(string message)
        {
            _messageService.ShowWarning(message);
        }

        protected MessageBoxResult ShowYesOrNo(string message)
        {
            return _messageService.ShowYesOrNo(message);
        }
    }
}
