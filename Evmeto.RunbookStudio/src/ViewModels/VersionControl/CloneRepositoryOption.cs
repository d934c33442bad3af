/*
 * Lazily builds a repository selector view model from a factory the first time ViewModel is read,
 * and disposes it only if it was ever created.
 */
using System;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneRepositoryOption : IDisposable
    {
        private readonly System.Lazy<IRepositorySelectorViewModel> _viewModel;

        public CloneRepositoryOption(Func<IRepositorySelectorViewModel> factory)
        {
            _viewModel = new System.Lazy<IRepositorySelectorViewModel>(factory);
        }

        public string Name { get; set; }
        public Uri ImageUri { get; set; }

        public IRepositorySelectorViewModel ViewModel => _viewModel.Value;

        public void Dispose()
        {
            // Checking IsValueCreated avoids constructing a view model just to dispose it.
            if (_viewModel.IsValueCreated)
            {
                _viewModel.Value.Dispose();
            }
        }
    }
}
