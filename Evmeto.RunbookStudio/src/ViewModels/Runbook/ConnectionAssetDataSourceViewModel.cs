/*
 * Edits a data source that names a connection asset. It lists the names of available connection
 * assets that belong to the azure service's active automation account, optionally narrowed to one
 * connection type and sorted ascending. The active account is mirrored into AutomationAccount, and
 * each change there rebuilds the list filter. Edits to ConnectionName are throttled and then
 * committed by replacing DataSource with a new instance, which DoValidate checks with the shared
 * validator. Disposing the view model tears down the account and list subscriptions.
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
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ConnectionAssetDataSourceViewModel : DataSourceViewModelBase<ConnectionAssetDataSource>
    {
        /// <summary>
        /// One validator instance is shared by every view model of this type.
        /// </summary>
        private static readonly IValidator<ConnectionAssetDataSource> Validator = new ConnectionAssetDataSourceValidator();

        private readonly ReadOnlyObservableCollection<string> _connections;
        private readonly IAzureService _azureService;
        private readonly IDisposable _cleanUp;

        private AutomationAccount _automationAccount;
        private string _connectionName;

        public ConnectionAssetDataSourceViewModel(ConnectionAssetDataSource dataSource, string connectionType, IAzureService azureService, IMessageService messageService)
            : base(dataSource, messageService)
        {
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

            ConnectionName = DataSource.ConnectionName;
            // A null type becomes empty, which BuildFilter treats as "any connection type".
            ConnectionType = connectionType ?? string.Empty;

            var automationAccountSubscription = this.WhenAnyValue(x => x._azureService.ActiveAutomationAccount)
                .BindTo(this, x => x.AutomationAccount);

            // Each account change emits a fresh predicate, so the connection list below is
            // re-filtered against the newly selected account.
            var filter = this.WhenAnyValue(x => x.AutomationAccount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(BuildFilter);

            // The list is rebuilt from the service's cache of available connection assets whenever
            // the cache or the predicate changes. Only names are kept, so two assets with the same
            // name both appear.
            var connectionsSubscription = _azureService.Connect<ConnectionAsset>(x => x.IsAvailable())
                .Filter(filter, true)
                .Transform(x => x.Name)
                .Sort(SortExpressionComparer<string>.Ascending(x => x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _connections)
                .Subscribe();

            // Skip(1) drops the value set in the constructor, so opening the editor does not
            // replace DataSource with a copy. The throttle commits only the last name after 250 ms
            // without edits; typing "abc" quickly yields one data source for "abc".
            var connectionNameSubscription = this.WhenAnyValue(x => x.ConnectionName)
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .Select(x => new ConnectionAssetDataSource(x))
                .BindTo(this, x => x.DataSource);

            _cleanUp = new CompositeDisposable(
                automationAccountSubscription,
                connectionsSubscription);
        }

        public ReadOnlyObservableCollection<string> Connections => _connections;

        public string ConnectionType { get; private set; }

        public AutomationAccount AutomationAccount
        {
            get => _automationAccount;
            set => this.RaiseAndSetIfChanged(ref _automationAccount, value);
        }

        public string ConnectionName
        {
            get => _connectionName;
            set => this.RaiseAndSetIfChanged(ref _connectionName, value);
        }

        protected override ValidationResult DoValidate()
        {
            return Validator.Validate(DataSource);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// With no account selected, the Id comparison is made against null, so only connections
        /// whose ParentId is null pass.
        /// </summary>
        private Func<ConnectionAsset, bool> BuildFilter(AutomationAccount automationAccount)
        {
            return connection =>
            {
                if (connection.ParentId != automationAccount?.Id)
                {
                    return false;
                }

                // An empty or blank ConnectionType accepts every type. Otherwise the match ignores
                // case, so "azureserviceprincipal" matches "AzureServicePrincipal".
                return string.IsNullOrWhiteSpace(ConnectionType) || ConnectionType.Equals(connection.ConnectionType, StringComparison.OrdinalIgnoreCase);
            };
        }
    }
}
