/*
 * Drives the Open menu. Browse shows an open-file dialog and hands the chosen paths to the
 * document manager. Details holds the recent-file list built by the factory. A
 * RunbookStudioException is reported in an error dialog instead of faulting the command, and
 * Dispose releases the recent-file list.
 */
using System;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class OpenMenuViewModel : ReactiveObject
    {
        private readonly IDialogService _dialogService;
        private readonly IDocumentManager _documentManager;

        public OpenMenuViewModel(
            IDialogService dialogService,
            IDocumentManager documentManager,
            IViewModelFactory viewModelFactory)
        {

            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            // The factory is only needed while constructing, so it is checked but not stored.
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Details = viewModelFactory.CreateRecentFileListViewModel();
            // CreateFromTask keeps the command executing, and so unable to start again, until
            // OpenRunbooksAsync completes.
            Browse = ReactiveCommand.CreateFromTask(OnOpenRunbook);
        }

        public void Dispose()
        {
            Details.Dispose();
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Browse { get; }

        public IRecentFileListViewModel Details { get; }

        private async Task OnOpenRunbook()
        {
            try
            {
                // Whatever the dialog returns is passed straight to OpenRunbooksAsync, with no
                // check in this method.
                var paths = _dialogService.ShowOpenRunbookFileDialog();
                await _documentManager.OpenRunbooksAsync(paths);
            }
            catch (RunbookStudioException ex)
            {
                // Only RunbookStudioException is caught here. Any other exception goes to the
                // command's ThrownExceptions.
                _dialogService.ShowError("Failed to open runbook. " + ex.Message);
            }
        }
    }
}
