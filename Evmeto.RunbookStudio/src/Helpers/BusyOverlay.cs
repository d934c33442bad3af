using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Shows the shell's busy overlay with a status message for as long as it is not disposed;
    /// disposing it hides the overlay again.
    /// </summary>
    public sealed class BusyOverlay : IBusyStatus
    {
        private readonly IShellViewModel _shell;
        private bool _disposed;

        public BusyOverlay(IShellViewModel shell, string statusMessage)
        {
            Ensure.Any.IsNotNull(shell, nameof(shell));
            _shell = shell;
            StatusMessage = statusMessage;
            _shell.IsBusy = true;
        }

        public string StatusMessage
        {
            get => _shell.BusyStatus;
            set => _shell.BusyStatus = value;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _shell.IsBusy = false;
            _shell.BusyStatus = string.Empty;
        }
    }
}
