/*
 * Presents the discovery settings of a parent smart activity: the connection it uses, the
 * connection names the user can choose from, and view models for the parent's cascading
 * parameters. The constructor wires everything up. Parameters and tenant connections flow through
 * DynamicData pipelines onto the main thread into read-only collections. Changes to Connection are
 * pushed back to the parent's ConnectionName. Update and Reset reuse the parent's own commands,
 * while Add opens a dialog and selects the new connection by name.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class DiscoveryViewModel : GroupViewModel
    {
        /// <summary>
        /// Holds the two DynamicData subscriptions from the constructor so that Dispose can end
        /// them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<ISmartPropertyViewModel> _smartProperties;
        private readonly ReadOnlyObservableCollection<string> _connections;
        private readonly IDialogService _dialogService;
        private string _connection;

        public DiscoveryViewModel(ISmartActivityViewModel parent, IConnectionService connections, IDialogService dialogService, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base(messageService, "Discovery")
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            Ensure.Any.IsNotNull(connections, nameof(connections));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            EnsureArg.IsNotNull(parent, nameof(parent));

            Icon = Glyphs.DiscoveryLarge;
            // Connection is copied from the parent before the WhenAnyValue subscription below, so
            // that subscription's Skip(1) drops this first value.
            Connection = parent.ConnectionName;
            ConnectionType = parent.ConnectionType;

            Update = parent.Refresh;
            Reset = parent.Reset;

            Add = ReactiveCommand.Create(OnAddSmartConnection);

            // Only parameters with IsCascading pass the filter. Each one that passes becomes a
            // smart property view model built by the factory. The list follows later adds and
            // removes in the parent's parameter set.
            parent.Parameters
                .Connect(parameter => parameter.IsCascading)
                .Transform(x => viewModelFactory.CreateSmartPropertyViewModel(parent, x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _smartProperties)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Keeps only tenant connections whose type matches the parent's connection type name,
            // sorted by Name. RemoveKey turns the keyed cache into a list so it can be projected
            // to plain names; for example, matching connections "b" and "a" appear as "a", "b".
            connections.TenantConnections
                .Connect(x => x.ConnectionType == parent.ConnectionType.ConnectionTypeName)
                .Sort(SortExpressionComparer<SmartConnection>.Ascending(x => x.Name))
                .RemoveKey()
                .Transform(x => x.Name)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _connections)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Skip(1) ignores the value already present at subscription, so constructing the view
            // model does not write back to the parent. Later values are written to the parent only
            // after passing WhereNotNullOrEmpty.
            this.WhenAnyValue(x => x.Connection)
                .Skip(1)
                .WhereNotNullOrEmpty()
                .BindTo(parent, x => x.ConnectionName);
        }

        public ReactiveCommand<Unit, Unit> Add { get; }

        public string Connection
        {
            get => _connection;
            set => this.RaiseAndSetIfChanged(ref _connection, value);
        }

        public ReadOnlyObservableCollection<string> Connections => _connections;

        public ConnectionType ConnectionType { get; }

        public ReactiveCommand<Unit, Unit> Update { get; }
        public ReactiveCommand<Unit, Unit> Reset { get; }

        public ReadOnlyObservableCollection<ISmartPropertyViewModel> SmartProperties => _smartProperties;

        /// <summary>
        /// Ends both pipelines before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens the add dialog for this view's ConnectionType. A cancelled dialog, which has no
        /// value, leaves Connection unchanged. Otherwise, setting Connection by name also updates
        /// the parent through the binding above.
        /// </summary>
        private void OnAddSmartConnection()
        {
            var connection = _dialogService.ShowAddSmartConnectionDialog(ConnectionType);
            if (connection.HasValue)
            {
                Connection = connection.Value.Name;
            }
        }
    }
}
