/*
 * Edits a data source that names a certificate asset from the active automation account. The view
 * model follows the Azure service's active account. It uses that account to filter the service's
 * available certificate assets down to a sorted list of names for the UI. The certificate name the
 * user picks becomes a new DataSource after a short pause. Dispose tears down the account
 * subscription and the certificate list subscription.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class CertificateAssetDataSourceViewModel : DataSourceViewModelBase<CertificateAssetDataSource>
    {
        private static readonly IValidator<CertificateAssetDataSource> Validator
            = new CertificateAssetDataSourceValidator();

        private readonly IAzureService _azureService;
        private readonly ReadOnlyObservableCollection<string> _certificates;
        private readonly IDisposable _cleanUp;

        private AutomationAccount _automationAccount;
        private string _certificateName;

        public CertificateAssetDataSourceViewModel(CertificateAssetDataSource dataSource,
                                                   IAzureService azureService,
                                                   IMessageService messageService) : base (dataSource, messageService)
        {
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

            // Seeds the editable name from the stored data source. The DataSource binding below
            // skips this initial value.
            CertificateName = DataSource.CertificateName;

            // Tracks the service's active account, so switching accounts re-filters the
            // certificate list.
            var automationAccountBinding
                = this
                        .WhenAnyValue(x => x._azureService.ActiveAutomationAccount)
                        .BindTo(this, x => x.AutomationAccount);

            // Each account change produces a new filter predicate, and the list is re-evaluated
            // against it.
            var filter =
                this.WhenAnyValue(x => x.AutomationAccount)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Select(BuildFilter);

            // Only certificates that pass IsAvailable and whose ParentId matches the current
            // automation account are listed, sorted by name and bound on the UI thread in batches
            // of 25.
            var certificatesBinding
                = _azureService
                        .Connect<CertificateAsset>(x => x.IsAvailable())
                        .Filter(filter)
                        .Transform(x => x.Name)
                        .Sort(SortExpressionComparer<string>.Ascending(x => x))
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _certificates, 25)
                        .Subscribe();

            // The starting name is skipped, then edits are throttled for 250 ms on the UI
            // scheduler. A null or empty name yields a data source with no certificate name; any
            // other name yields a data source for that certificate.
            var dataSourceBinding
                = this
                    .WhenAnyValue(x => x.CertificateName)
                    .Skip(1)
                    .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                    .Select(x => x.IsNullOrEmpty() ? new CertificateAssetDataSource() : new CertificateAssetDataSource(x))
                    .BindTo(this, x => x.DataSource);

            _cleanUp = new CompositeDisposable(
                                               automationAccountBinding,
                                               certificatesBinding
            );
        }

        public AutomationAccount AutomationAccount
        {
            get => _automationAccount;
            set => this.RaiseAndSetIfChanged(ref _automationAccount, value);
        }

        public string CertificateName
        {
            get => _certificateName;
            set => this.RaiseAndSetIfChanged(ref _certificateName, value);
        }

        public ReadOnlyObservableCollection<string> Certificates => _certificates;

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        protected override ValidationResult DoValidate()
        {
            return Validator.Validate(DataSource);
        }

        /// <summary>
        /// The predicate captures the account when it is built. With no active account it compares
        /// ParentId to null, so only resources without a parent match.
        /// </summary>
        private static Func<CloudResource, bool> BuildFilter(AutomationAccount automationAccount)
        {
            return certificate => certificate.ParentId == automationAccount?.Id;
        }
    }
}
