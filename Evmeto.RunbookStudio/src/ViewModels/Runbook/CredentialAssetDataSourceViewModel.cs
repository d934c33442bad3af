/*
 * Lets the user pick a credential asset as a runbook data source. Credential names come from the
 * Azure service and are filtered to the active automation account, sorted and exposed as a bound
 * list, while the typed CredentialName becomes a new CredentialAssetDataSource. The service's
 * ActiveAutomationAccount flows into AutomationAccount, and each change rebuilds the filter
 * predicate. Replacing DataSource makes the base class re-validate it with the shared static
 * validator and refresh its description.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class CredentialAssetDataSourceViewModel : DataSourceViewModelBase<CredentialAssetDataSource>
    {
        /// <summary>
        /// One validator instance is shared by every view model of this type; it only reads the
        /// DataSource passed to it.
        /// </summary>
        private static readonly IValidator<CredentialAssetDataSource> Validator = new CredentialAssetDataSourceValidator();

        private readonly ReadOnlyObservableCollection<string> _credentials;
        private readonly IAzureService                         _azureService;
        private readonly IDisposable                           _cleanUp;

        private AutomationAccount _automationAccount;
        private string            _credentialName;

        public CredentialAssetDataSourceViewModel(CredentialAssetDataSource dataSource, IAzureService azureService, IMessageService messageService)
            : base(dataSource, messageService)
        {
            _azureService  = EnsureArg.IsNotNull(azureService, nameof(azureService));
            // Seeds the text from the incoming data source; Skip(1) below drops this initial
            // value, so construction does not replace DataSource.
            CredentialName = DataSource.CredentialName;

            var automationAccountPropertyBinding = this
                .WhenAnyValue(x => x._azureService.ActiveAutomationAccount)
                .BindTo(this, x => x.AutomationAccount);

            var automationAccountObservable = this
                .WhenAnyValue(x => x.AutomationAccount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(BuildFilter);

            // Only available credentials are considered; each change of AutomationAccount
            // re-applies a new predicate to the whole set before names are projected, sorted
            // ascending and bound on the main thread.
            var credentialLoader = _azureService.Connect<CredentialAsset>(x => x.IsAvailable())
                .Filter(automationAccountObservable, true)
                .Transform(x => x.Name)
                .Sort(SortExpressionComparer<string>.Ascending(x => x), SortOptimisations.None, 100)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _credentials, 25)
                .Subscribe();

            // Typing is throttled by 250 ms on the main thread, so only the value held after a
            // pause becomes a new data source; a null or empty name yields a default
            // CredentialAssetDataSource rather than one built from the name.
            var dataSourcePropertyBinding = this
                .WhenAnyValue(x => x.CredentialName)
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .Select(x => x.IsNullOrEmpty() 
                    ? new CredentialAssetDataSource() 
                    : new CredentialAssetDataSource(x))
                .BindTo(this, x => x.DataSource);

            _cleanUp = new CompositeDisposable(automationAccountPropertyBinding, credentialLoader);
        }

        public ReadOnlyObservableCollection<string> Credentials {  get { return _credentials; } }

        public AutomationAccount AutomationAccount
        {
            get { return _automationAccount; }
            set { this.RaiseAndSetIfChanged(ref _automationAccount, value); }
        }

        public string CredentialName
        {
            get { return _credentialName; }
            set { this.RaiseAndSetIfChanged(ref _credentialName, value); }
        }

        protected override void Dispose(bool disposing)
        {
            // Stops the account binding and the credential pipeline before base disposal.
            _cleanUp?.Dispose();

            base.Dispose(disposing);
        }

        protected override ValidationResult DoValidate()
        {
            return Validator.Validate(DataSource);
        }

        private static Func<CloudResource, bool> BuildFilter(AutomationAccount automationAccount)
        {
            // With no account the right side is null, so only credentials whose ParentId is null
            // pass; any credential under an account is then hidden.
            return (CloudResource credential) => credential.ParentId == automationAccount?.Id;
        }
    }
}
