/*
 * Shows a non-empty diagnostics text in a dialog and offers a Copy command that puts that text on
 * the clipboard through the file service; the message service goes to the dialog base.
 */
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class DiagnosticsViewModel : DialogWindowBase
    {
        public DiagnosticsViewModel(IMessageService messageService,
                                    IFileService fileService,
                                    string diagnostics) : base(messageService)
        {
            Ensure.Any.IsNotNull(fileService, nameof(fileService));

            // Empty text is rejected as well as null.
            Diagnostics = Ensure.String.IsNotNullOrEmpty(diagnostics, nameof(diagnostics));
            Copy = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(Diagnostics));
        }

        public ReactiveCommand<Unit, Unit> Copy { get; }

        public string Diagnostics { get; }
    }
}
