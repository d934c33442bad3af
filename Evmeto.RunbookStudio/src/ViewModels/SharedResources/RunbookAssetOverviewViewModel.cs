using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.ViewModels.SharedResources
{
    /// <summary>
    /// A view model representing an Azure Automation Runbook.
    /// </summary>
    public class RunbookAssetOverviewViewModel : GroupViewModel
    {
        /// <summary>
        /// Resource group, account name and location are read from this on every get.
        /// </summary>
        private readonly AutomationAccount _automationAccount;

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookAssetOverviewViewModel"/> class.
        /// </summary>
        /// <param name="parent">The view model representing the Azure Automation Account which contains the runbook asset</param>
        /// <param name="runbookAsset">The runbook asset.</param>
        /// <param name="messageService">The message service used to surface user actionable messages to the user</param>
        public RunbookAssetOverviewViewModel(IAutomationAccountViewModel parent, RunbookAsset runbookAsset, IMessageService messageService)
            : base(messageService, "Runbook Overview")
        {
            // The parent must also have a non-null Subscription, because its name is read below.
            Ensure.That(parent, nameof(parent)).IsNotNull();
            Ensure.That(runbookAsset, nameof(runbookAsset)).IsNotNull();

            RunbookAsset = Ensure.That(runbookAsset, nameof(runbookAsset)).IsNotNull().Value;

            SubscriptionName = parent.Subscription.Name;
            // This is empty when no cloud modified time is set. Otherwise it shows local time in
            // the current culture's short "g" pattern, not the invariant culture.
            LastModified = !runbookAsset.CloudModifiedTime.HasValue ? string.Empty : $"{runbookAsset.CloudModifiedTime.Value.ToLocalTime():g}";
            Icon = Helpers.Glyphs.RunbookLarge;
            // The asset's own tag pairs are shown, so every HasTags read reflects the current tags.
            Tags = RunbookAsset.Tags;
            _automationAccount = parent.AutomationAccount;
        }

        /// <summary>
        /// Gets the runbook asset.
        /// </summary>
        public RunbookAsset RunbookAsset { get; }

        /// <summary>
        /// Gets the containing subscription.
        /// </summary>
        public string SubscriptionName { get; }

        /// <summary>
        /// Gets the name of the runbook.
        /// </summary>
        public string RunbookName => RunbookAsset.Name;

        /// <summary>
        /// Gets the containing resource group.
        /// </summary>
        public string ResourceGroupName => _automationAccount.ResourceGroupName;

        /// <summary>
        /// Gets the containing Automation Account.
        /// </summary>
        public string AutomationAccountName => _automationAccount.Name;

        /// <summary>
        /// Gets the navigation property to the Automation Account's location
        /// </summary>
        public string Location => _automationAccount.Location;

        /// <summary>
        /// Gets the runbook's status.
        /// </summary>
        public RunbookState RunbookStatus => RunbookAsset.RunbookState;

        /// <summary>
        /// Gets the runbook's type.
        /// </summary>
        public RunbookType RunbookType => RunbookAsset.RunbookType;

        /// <summary>
        /// Gets the last modification time for the runbook.
        /// </summary>
        public string LastModified { get; }

        /// <summary>
        /// Gets the runbooks tags.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> Tags { get; }
        
        /// <summary>
        /// Gets a value indicating whether the runbook has tags.
        /// </summary>
        public bool HasTags => Tags.Any();
    }
}
