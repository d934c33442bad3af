/*
 * Dialog state for a webhook: name, enabled flag, a nullable expiry time, a settable Uri, a RunOn
 * string, a Hosts list and runbook job parameters. IsExpired, IsNewWebhook and IsWebookNameUnique
 * are get-only, and CopyWebhookUrl is a plain ICommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IAddOrUpdateWebhookViewModel : IDialogViewModel, IDisposable, IHasValidationResult
    {
        ICommand CopyWebhookUrl { get; }
        DateTime? ExpiryTime { get; set; }
        IEnumerable<string> Hosts { get; }
        bool IsEnabled { get; set; }
        bool IsExpired { get; }
        bool IsNewWebhook { get; }
        bool IsWebookNameUnique { get; }
        IEnumerable<IRunbookJobParameterViewModel> Parameters { get; }
        string RunOn { get; set; }
        Uri Uri { get; set; }
        string WebhookName { get; set; }
    }
}
