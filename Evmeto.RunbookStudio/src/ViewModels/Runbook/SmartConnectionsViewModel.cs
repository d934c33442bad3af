/*
 * Backs a dialog for managing smart connections: a filtered, name-sorted list, a count, and
 * commands to add, copy, update, delete, export and import. One published stream from the
 * connection service feeds both the count and an observable cache. The visible list is built from
 * that cache and refiltered whenever the active tenant or ShowActiveOnly changes. Add, copy and
 * update open dialogs and, on success, select the resulting connection once the cache reports it.
 * Command errors go to ShowError.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class SmartConnectionsViewModel : DialogWindowBase
    {
        private readonly ReadOnlyObservableCollection<SmartConnection> _smartConnections;
        /// <summary>
        /// Holds at most one pending auto-select subscription. Assigning a new one disposes the
        /// previous one, so only the latest dialog result gets selected.
        /// </summary>
        private readonly SerialDisposable _autoSelector = new SerialDisposable();
        private readonly ObservableAsPropertyHelper<int> _connectionCount;
        private readonly IObservableCache<SmartConnection, Guid> _cache;
        private readonly IConnectionService _connectionService;
        private readonly IDialogService _dialogService;
        private readonly ITenantService _tenantService;
        private readonly IDisposable _cleanUp;

        private bool _showActiveOnly;
        private SmartConnection _selectedItem;

        public SmartConnectionsViewModel(IConnectionService connectionService, IDialogService dialogService, IMessageService messageService, ITenantService tenantService)
            : base(messageService)
        {
            _connectionService = Ensure.Any.IsNotNull(connectionService, nameof(connectionService));
            _dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));
            _tenantService = EnsureArg.IsNotNull(tenantService, nameof(tenantService));

            // Publish lets the count and the cache share one upstream subscription. Nothing flows
            // until dataSource.Connect() runs at the end of the constructor, after both consumers
            // are attached.
            var dataSource = _connectionService.AllConnections
                .Connect()
                .Publish();

            // Counts every connection from the unfiltered source, so ShowActiveOnly does not
            // affect this number. The count is raised as a property on the main thread.
            _connectionCount = dataSource.ForAggregation().Count()
                .ToProperty(this, x => x.ConnectionCount, scheduler: RxApp.MainThreadScheduler);

            // Each change of the active tenant or ShowActiveOnly produces a new predicate, and
            // Filter reapplies it to the whole cache.
            var filter = this.WhenAnyValue(x => x._tenantService.ActiveTenant, x => x.ShowActiveOnly)
                .Select(x => GetConnectionFilter(x.Item1, x.Item2));

            _cache = dataSource.AsObservableCache();

            var connectionsSubscription = _cache
                .Connect()
                .Filter(filter)
                .Sort(SortExpressionComparer<SmartConnection>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _smartConnections)
                .Subscribe();

            // Evaluated once here: the tenant count at construction decides whether Add and Import
            // can execute for the life of this view model.
            var hasTenants = Observable.Return(_tenantService.TenantCount != 0);

            Add = ReactiveCommand.Create(OnAddSmartConnection, hasTenants);
            Add.ThrownExceptions.Subscribe(ShowError);

            // Gates Update, Copy and Delete on SelectedItem through SelectNotNull. These commands
            // receive the connection as their parameter rather than reading SelectedItem
            // themselves.
            var notNullSelection = this.WhenAnyValue(x => x.SelectedItem)
                .SelectNotNull();

            Update = ReactiveCommand.Create<SmartConnection>(OnUpdateSmartConnection, notNullSelection);
            Update.ThrownExceptions.Subscribe(ShowError);

            Copy = ReactiveCommand.Create<SmartConnection>(OnCopySmartConnection, notNullSelection);
            Copy.ThrownExceptions.Subscribe(ShowError);

            Delete = ReactiveCommand.Create<SmartConnection>(OnDeleteSmartConnection, notNullSelection);
            Delete.ThrownExceptions.Subscribe(ShowError);

            // Export depends on the unfiltered total, so it stays enabled even when ShowActiveOnly
            // hides every row.
            var hasConnections = this.WhenAnyValue(x => x.ConnectionCount).Select(x => x != 0);

            Export = ReactiveCommand.Create(_dialogService.ShowExportSmartConnectionsDialog, hasConnections);
            Export.ThrownExceptions.Subscribe(ShowError);

            Import = ReactiveCommand.Create(_dialogService.ShowImportSmartConnectionsDialog, hasTenants);
            Import.ThrownExceptions.Subscribe(ShowError);

            // Disposing the Connect() handle disconnects the published source. Disposing
            // _autoSelector cancels any pending auto-selection.
            _cleanUp = new CompositeDisposable(_cache, connectionsSubscription, _connectionCount, dataSource.Connect(), _autoSelector);
        }

        public int ConnectionCount => _connectionCount.Value;

        /// <summary>
        /// When showActiveOnly is false, every connection passes. Otherwise TenantName must equal
        /// the tenant's name under a case-sensitive ordinal comparison, so "Prod" against "prod"
        /// fails. With a null tenant, only connections whose TenantName is null pass.
        /// </summary>
        private Func<SmartConnection, bool> GetConnectionFilter(Tenant tenant, bool showActiveOnly)
        {
            return c => !showActiveOnly || string.CompareOrdinal(c.TenantName, tenant?.Name) == 0;
        }

        public ReactiveCommand<Unit, Unit> Add { get; }

        public ReactiveCommand<SmartConnection, Unit> Copy { get; }

        public ReactiveCommand<SmartConnection, Unit> Delete { get; }

        public ReactiveCommand<Unit, bool?> Export { get; }

        public ReactiveCommand<Unit, bool?> Import { get; }

        public SmartConnection SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public ReadOnlyObservableCollection<SmartConnection> SmartConnections => _smartConnections;

        public bool ShowActiveOnly
        {
            get => _showActiveOnly;
            set => this.RaiseAndSetIfChanged(ref _showActiveOnly, value);
        }

        public ReactiveCommand<SmartConnection, Unit> Update { get; }

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The dialog returns an optional connection. When it has a value, its Id is selected once
        /// the cache reports it, rather than immediately.
        /// </summary>
        private void OnAddSmartConnection()
        {
            var result = _dialogService.ShowAddSmartConnectionDialog();
            if (result.HasValue)
            {
                SelectWhenLoaded(result.Value.Id);
            }
        }

        private void OnCopySmartConnection(SmartConnection connection)
        {
            EnsureArg.IsNotNull(connection, nameof(connection));

            var result = _dialogService.ShowCopySmartConnectionDialog(connection);
            if (result.HasValue)
            {
                SelectWhenLoaded(result.Value.Id);
            }
        }

        /// <summary>
        /// The connection's name is formatted into the confirmation text. Any answer other than Yes
        /// leaves the service untouched.
        /// </summary>
        private void OnDeleteSmartConnection(SmartConnection connection)
        {
            var message = CommonStrings.ConfirmDeleteConnection.FormatWith(connection.Name);

            if (_dialogService.ShowYesOrNo(message) == MessageBoxResult.Yes)
            {
                _connectionService.Remove(connection);
            }
        }

        /// <summary>
        /// Same flow as copy: a returned connection is selected by Id once the cache reports it.
        /// </summary>
        private void OnUpdateSmartConnection(SmartConnection connection)
        {
            EnsureArg.IsNotNull(connection, nameof(connection));

            var result = _dialogService.ShowUpdateSmartConnectionDialog(connection);
            if (result.HasValue)
            {
                SelectWhenLoaded(result.Value.Id);
            }
        }

        /// <summary>
        /// Watches the cache for the given key and takes only the first change for it, then sets
        /// SelectedItem from that change's Current on the main thread. Replacing
        /// _autoSelector.Disposable drops any earlier wait still pending.
        /// </summary>
        private void SelectWhenLoaded(Guid id)
        {
            _autoSelector.Disposable = _cache.Watch(id)
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(change => { SelectedItem = change.Current; });
        }
    }
}
