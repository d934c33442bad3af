/*
 * Read-only dialog showing one job stream's type, summary and full text. A command copies the full
 * text to the clipboard, and copy failures are reported through the base class's `ShowError`.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Reactive;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class JobStreamDetailsViewModel : DialogWindowBase
    {
        public JobStreamDetailsViewModel(RunbookJobStream jobStream, IFileService fileService, IMessageService messageService) : base(messageService)
        {
            Ensure.Any.IsNotNull(fileService, nameof(fileService));

            _jobStream = Ensure.Any.IsNotNull(jobStream, nameof(jobStream));

            CopyToClipboard = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(Details));
            CopyToClipboard.ThrownExceptions.Subscribe(ShowError);
        }

        public ReactiveCommand<Unit, Unit> CopyToClipboard { get; }

        /// <summary>
        /// This reads from the stream model on each access instead of keeping a copy.
        /// </summary>
        public string Details => _jobStream.StreamText;

        public JobStreamType StreamType => _jobStream.StreamType;

        public string Summary => _jobStream.Summary;

        private readonly RunbookJobStream _jobStream;
    }
}
