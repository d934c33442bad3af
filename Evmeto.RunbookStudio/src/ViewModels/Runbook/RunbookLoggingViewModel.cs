/*
 * Presents a runbook's verbose, progress and activity-trace logging settings as a "Logging and
 * Tracing" group. The constructor copies the three values from the runbook and then binds each
 * property one way back, so every later edit is written through to the runbook. Changes made to
 * the runbook afterwards are not observed.
 */
using System;
using FluentValidation;
using Evmeto.RunbookStudio.Helpers;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class RunbookLoggingViewModel : GroupViewModel
    {
        private Boolean _logVerbose;
        private Boolean _logProgress;
        private LogActivityTrace _logActivityTrace;

        public RunbookLoggingViewModel(IRunbookViewModel runbook, IMessageService messageService)
            : base(messageService, "Logging and Tracing")
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            Icon = Glyphs.LogLarge;

            LogVerbose = runbook.LogVerbose;
            LogProgress = runbook.LogProgress;
            LogActivityTrace = runbook.LogActivityTrace;
            
            // The values are copied before binding because WhenAnyValue emits immediately. Its
            // first push therefore writes back the runbook's own value rather than a default.
            this.WhenAnyValue(x => x.LogVerbose)
                .BindTo(runbook, x => x.LogVerbose);

            this.WhenAnyValue(x => x.LogProgress)
                .BindTo(runbook, x => x.LogProgress);

            this.WhenAnyValue(x => x.LogActivityTrace)
                .BindTo(runbook, x => x.LogActivityTrace);
        }

        public Boolean LogVerbose
        {
            get => _logVerbose;
            set => this.RaiseAndSetIfChanged(ref _logVerbose, value);
        }

        public Boolean LogProgress
        {
            get => _logProgress;
            set => this.RaiseAndSetIfChanged(ref _logProgress, value);
        }

        public LogActivityTrace LogActivityTrace
        {
            get => _logActivityTrace;
            set => this.RaiseAndSetIfChanged(ref _logActivityTrace, value);
        }
    }
}
