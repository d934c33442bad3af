/*
 * Creates or edits a webhook that starts a runbook, and saves it through the Azure service. Two
 * public constructors cover the two cases, one for a new webhook with a given Uri and one for an
 * existing Webhook. Both chain to a private constructor. That constructor sets up the base
 * parameter handling, splits validation errors into two flags and fills the host list. The
 * new-webhook path also sets up a name uniqueness check and a command that copies the Uri to the
 * clipboard. DoSave copies the form fields into the Webhook and sends it to the service.
 */
namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Cloud;
    using Common.Exceptions;
    using Common.Extensions;
    using EnsureThat;
    using Helpers;
    using Interfaces;
    using Models;
    using ReactiveUI;
    using Runbook;
    using Services;
    using Validators;

    public class AddOrUpdateWebhookViewModel : RunbookJobViewModelBase, IAddOrUpdateWebhookViewModel
    {
        #region Fields

        /// <summary>
        /// One validator instance is shared by every view model of this type.
        /// </summary>
        private static readonly CreateOrUpdateWebhookValidator Validator = new CreateOrUpdateWebhookValidator();

        private readonly AutomationAccount _automationAccount;

        private readonly CompositeDisposable _cleanup = new CompositeDisposable();

        private readonly List<string> _hosts = new List<string>();

        private readonly RunbookAsset _runbookAsset;

        private readonly IAzureService _azureService;

        private DateTime? _expiryTime;

        private bool _hasInvalidParameters;

        private bool _hasInvalidWebhookProperties;

        private bool _isEnabled;

        private bool _isWebhookNameUnique;

        private string _runOn;

        private string _webhookName;

        private Uri _uri;

        #endregion

        #region Constructors and Destructors

        public AddOrUpdateWebhookViewModel(
            AutomationAccount automationAccount,
            RunbookAsset runbook,
            IAzureService azureService,
            IMessageService messageService,
            Uri uri)
            : this(automationAccount, runbook, azureService, messageService)
        {
            // The defaults for a new webhook are set without raising change notifications.
            using (SuppressChangeNotifications())
            {
                WebhookName = string.Empty;
                Uri = uri;
                // Rounded to the minute and one year ahead. For example, if the current UTC time
                // rounds to 10:15, the default expiry is 10:15 on the same date of the following
                // year.
                ExpiryTime = DateTime.UtcNow.ToNearestMinute().AddYears(1);
                IsExpired = false;
                IsEnabled = true;
                RunOn = "Azure";
            }

            // This command is created only on the new-webhook path.
            CopyWebhookUrl = ReactiveCommand.Create(() => { Clipboard.SetText(Uri.AbsoluteUri); });

            // Each non-empty name is checked against the account's existing webhooks. Empty names
            // are skipped, so the last result stays in place. StartWith(true) keeps a fresh form
            // from being flagged before any name is typed.
            this.WhenAnyValue(x => x.WebhookName)
                .Where(x => x.IsNotNullOrEmpty())
                .Select(
                    x => azureService.IsResourceNameUnique<Webhook>(automationAccount, x))
                .StartWith(true)
                .BindTo(this, x => x.IsWebookNameUnique);
        }

        public AddOrUpdateWebhookViewModel(
            AutomationAccount automationAccount,
            RunbookAsset runbook,
            IAzureService azureService,
            IMessageService messageService,
            Webhook webhook)
            : this(automationAccount, runbook, azureService, messageService, webhook?.Parameters)
        {
            _automationAccount = EnsureArg.IsNotNull(automationAccount, nameof(automationAccount));
            _runbookAsset = EnsureArg.IsNotNull(runbook, nameof(runbook));
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

            using (SuppressChangeNotifications())
            {
                Webhook = webhook;
                WebhookName = Webhook?.Name ?? string.Empty;
                // A stored expiry is converted to its UTC DateTime. With no expiry, the same
                // default as for a new webhook is used: one year ahead, rounded to the minute.
                ExpiryTime = Webhook?.ExpiryTime?.UtcDateTime ?? DateTime.UtcNow.ToNearestMinute().AddYears(1);
                IsEnabled = Webhook?.IsEnabled ?? true;
                // True when the stored expiry is already in the past. For example, an expiry of
                // yesterday gives true, and one of next month gives false.
                IsExpired = ExpiryTime != null && ExpiryTime < DateTimeOffset.UtcNow;
                RunOn = Webhook?.RunOn ?? "Azure";
            }
        }

        private AddOrUpdateWebhookViewModel(
            AutomationAccount automationAccount,
            RunbookAsset runbook,
            IAzureService azureService,
            IMessageService messageService,
            IReadOnlyDictionary<string, string> parameterValues = default(IReadOnlyDictionary<string, string>))
            : base(runbook, runbook.Parameters, messageService, parameterValues)
        {
            // The base constructor reads runbook.Parameters before these checks run.
            _automationAccount = Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));
            _runbookAsset = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));

            // The validator tags errors about webhook fields with this view model as CustomState.
            // Those errors drive this flag.
            this.WhenAnyValue(x => x.ValidationResult)
                .Select(validationResult => validationResult.Errors.Any(x => x.CustomState == this))
                .BindTo(this, x => x.HasInvalidWebhookProperties);

            // Errors with any other CustomState are counted as parameter errors. One result can
            // set both flags.
            this.WhenAnyValue(x => x.ValidationResult)
                .Select(validationResult => validationResult.Errors.Any(x => x.CustomState != this))
                .BindTo(this, x => x.HasInvalidParameters);

            var hosts = FindHybridWorkers(automationAccount);

            // "Azure" is listed ahead of the hybrid worker group names.
            _hosts.AddRange(hosts.Select(x => x.Name).StartWith("Azure"));
        }

        #endregion

        #region Public Properties

        [NoChangeTracking]
        public bool HasInvalidParameters
        {
            get { return _hasInvalidParameters; }
            set { this.RaiseAndSetIfChanged(ref _hasInvalidParameters, value); }
        }

        [NoChangeTracking]
        public bool HasInvalidWebhookProperties
        {
            get { return _hasInvalidWebhookProperties; }
            set { this.RaiseAndSetIfChanged(ref _hasInvalidWebhookProperties, value); }
        }

        [NoChangeTracking]
        public Webhook Webhook { get; private set; }

        [NoChangeTracking]
        public ICommand CopyWebhookUrl { get; }

        /// <summary>
        /// A get-only property, so it is set only in the constructors and is not updated as
        /// ExpiryTime changes.
        /// </summary>
        public bool IsExpired { get; }

        public DateTime? ExpiryTime
        {
            get { return _expiryTime; }

            set { this.RaiseAndSetIfChanged(ref _expiryTime, value); }
        }

        [NoChangeTracking]
        public IEnumerable<string> Hosts => _hosts;

        public bool IsEnabled
        {
            get { return _isEnabled; }

            set { this.RaiseAndSetIfChanged(ref _isEnabled, value); }
        }

        [NoChangeTracking]
        public bool IsNewWebhook => Webhook == null;

        [NoChangeTracking]
        public bool IsWebookNameUnique
        {
            get { return _isWebhookNameUnique; }

            private set { this.RaiseAndSetIfChanged(ref _isWebhookNameUnique, value); }
        }

        public string RunOn
        {
            get { return _runOn; }

            set { this.RaiseAndSetIfChanged(ref _runOn, value); }
        }

        public Uri Uri
        {
            get { return _uri; }

            set { this.RaiseAndSetIfChanged(ref _uri, value); }
        }

        public string WebhookName
        {
            get { return _webhookName; }

            set { this.RaiseAndSetIfChanged(ref _webhookName, value); }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            _cleanup.Dispose();
            base.Dispose(disposing);
        }

        #region Methods

        protected override async Task<bool?> DoSave()
        {
            try
            {
                // The Uri is copied only when the webhook is created. An existing webhook keeps
                // its stored Uri, and its name is not changed here.
                Webhook = Webhook ?? new Webhook(WebhookName, _automationAccount.Id) { Uri = Uri.AbsoluteUri };
                // ExpiryTime must have a value at this point. SpecifyKind marks the value as UTC
                // without shifting the time, which matches the UTC values the constructors set.
                Webhook.ExpiryTime = DateTime.SpecifyKind(ExpiryTime.Value, DateTimeKind.Utc);
                Webhook.IsEnabled = IsEnabled;
                Webhook.RunbookName = _runbookAsset.Name;
                Webhook.RunOn = RunOn;
                // Clearing the parameters first makes the saved set exactly match the form's
                // current values.
                Webhook.Parameters.Clear();
                Webhook.Parameters.AddRange(ParameterValues);

                await _azureService.CreateOrUpdateAutomationResource(Webhook);
                return true;
            }
            catch (CloudOperationException ex)
            {
                // Cloud failures are rethrown as RunbookStudioException, with the runbook name and
                // the service message in the text.
                throw new RunbookStudioException($"Failed to create webhook for runbook '{_runbookAsset}'. {ex.Message}");
            }
        }

        protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        public IEnumerable<HybridWorkerGroup> FindHybridWorkers(CloudResource parent)
        {
            EnsureArg.IsNotNull(parent, nameof(parent));

            // The parent argument is only checked for null. The groups are listed for the stored
            // account, which the private constructor assigns before it calls this method.
            return _azureService.ListAssets<HybridWorkerGroup>(_automationAccount);
        }

        #endregion
    }
}
