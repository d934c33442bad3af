/*
 * Presents one job stream entry: type, creation time and text are read from the stream on each
 * access, while Summary is fixed at construction from the first line of the stream's summary.
 * ShowStreamDetails opens a details dialog for the stream, and any exception it throws is passed
 * to the dialog service's error display.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class JobStreamViewModel : IJobStreamViewModel
    {
        private readonly RunbookJobStream _jobStream;

        public JobStreamViewModel(RunbookJobStream jobStream, IDialogService dialogService)
        {
            _jobStream = Ensure.Any.IsNotNull(jobStream, nameof(jobStream));
            Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            Summary = _jobStream.Summary.GetFirstLine();
            ShowStreamDetails = ReactiveCommand.Create(() => dialogService.ShowJobStreamDetails(jobStream));
            // Subscribing to ThrownExceptions keeps a failing command from reaching ReactiveUI's
            // default exception handler.
            ShowStreamDetails.ThrownExceptions.Subscribe(dialogService.ShowError);
        }

        /// <inheritdoc />
        public ReactiveCommand<Unit, Unit> ShowStreamDetails { get; }

        /// <inheritdoc />
        public DateTimeOffset? CreationTime => _jobStream.CreateTime;

        /// <inheritdoc />
        public JobStreamType StreamType => _jobStream.StreamType;

        /// <inheritdoc />
        public string StreamText => _jobStream.StreamText;

        /// <inheritdoc />
        public string Summary { get; }
    }
}
