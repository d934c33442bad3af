using System;
using System.Globalization;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.SharedResources
{
    /// <summary>
    /// A view model for displaying webhooks.
    /// </summary>
    public class WebhookTileViewModel : ReactiveObject
    {
        /// <summary>
        /// Initializes an instance of the WebhookTileViewModel class.
        /// </summary>
        /// <param name="parent">The parent view model.</param>
        /// <param name="runbook">The runbook resource associated with the webhook.</param>
        /// <param name="webhook">The webhook resource being displayed by this view.</param>
        /// <param name="messageService">The service used for runbook studio UI interactions.</param>
        public WebhookTileViewModel(IAutomationAccountViewModel parent, RunbookAsset runbook, Webhook webhook, IMessageService messageService)
        {
            // The parent and message service are used only inside the command lambdas, so they are
            // checked here instead of being stored; a null would otherwise fail only when a
            // command first runs.
            Ensure.That(parent, nameof(parent)).IsNotNull();
            Runbook = Ensure.That(runbook, nameof(runbook)).IsNotNull().Value;
            Webhook = Ensure.That(webhook, nameof(webhook)).IsNotNull().Value;

            Ensure.That(messageService, nameof(messageService)).IsNotNull();

            //This will allow deletion when the account is offline, as well as online.
            Delete = ReactiveCommand.CreateFromTask(async _ =>
            {
                await parent.DeleteAsync(Webhook);
            });
            // Delete failures are shown to the user here instead of going to ReactiveUI's default
            // exception handler. The webhook name is read when the error happens.
            Delete.ThrownExceptions.Subscribe(ex => messageService.ShowError($"Failed to delete the webhook '{Webhook.Name}'. {ex.Message}"));

            // Update is synchronous and, like Delete, has no canExecute condition, so it can
            // always be invoked.
            Update = ReactiveCommand.Create(() => parent.UpdateWebhook(Runbook, webhook));
        }

        /// <summary>
        /// Gets the name of the webhook.
        /// </summary>
        public string Name => Webhook.Name;

        /// <summary>
        /// Gets whether the webhook is enabled.
        /// </summary>
        public bool IsEnabled => Webhook.IsEnabled;

        /// <summary>
        /// Gets the string representation of the expiry time of the webhook.
        /// </summary>
        public string ExpiryTime => Webhook.ExpiryTime?.ToString("G", CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the command to invoke to delete the webhook.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; }

        /// <summary>
        /// Gets the command to invoke to edit the webhook.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Update { get; }

        /// <summary>
        /// Gets the runbook which the webhook triggers.
        /// </summary>
        public RunbookAsset Runbook { get; }

        /// <summary>
        /// Gets the webhook resource being displayed by this view.
        /// </summary>
        public Webhook Webhook { get; }
    }
}
