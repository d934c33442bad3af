using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Shows the wait cursor while the application works on something, without a matching call
    /// to end it: the cursor is reset as soon as the dispatcher has gone idle again.
    /// </summary>
    public static class ApplicationStatus
    {
        private static bool _isBusy;

        public static void IsBusy()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (_isBusy || dispatcher is null)
            {
                return;
            }

            _isBusy = true;
            dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
            var timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle, dispatcher) { Interval = System.TimeSpan.Zero };
            timer.Tick += (sender, e) =>
            {
                _isBusy = false;
                Mouse.OverrideCursor = null;
                ((DispatcherTimer)sender).Stop();
            };
            timer.Start();
        }
    }
}
