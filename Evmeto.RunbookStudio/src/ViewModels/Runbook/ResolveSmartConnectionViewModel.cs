/*
 * Reassigns a smart activity's connection name by letting the user pick, create or edit a tenant
 * connection of the activity's connection type. The constructor subscribes to the service's tenant
 * connections. Those whose type matches case-insensitively are sorted by name and bound on the
 * main thread into SmartConnections, and that subscription is what the dialog disposes. The new
 * and edit commands open dialogs, and any connection they return becomes the selection. DoSave
 * writes the chosen name to the activity and, if UpdateAllActivities is set, to other smart
 * activities in the runbook with the same type and old name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ResolveSmartConnectionViewModel : SaveDialogWindowBase
    {
        private readonly ISmartActivityViewModel _activity;
        private readonly IDisposable _cleanUp;
        private readonly IConnectionService _connectionService;
        private readonly IDialogService _dialogService;
        private readonly ReadOnlyObservableCollection<SmartConnection> _smartConnections;

        private SmartConnection _selectedItem;
        private bool _updateAllActivities;
        /// <summary>
        /// The static validator is stateless and shared by all instances.
        /// </summary>
        private static readonly Validator TheValidator = new Validator();

        public ResolveSmartConnectionViewModel(ISmartActivityViewModel activity, IConnectionService connectionService, IDialogService dialogService, IMessageService messageService) : base(messageService)
        {
            _connectionService = Ensure.Any.IsNotNull(connectionService, nameof(connectionService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _activity = Ensure.Any.IsNotNull(activity, nameof(activity));

            ConnectionTypeName = _activity.ConnectionTypeName;
            MissingConnectionName = _activity.ConnectionName;
            // True only when the stored connection name parses as a GUID, so an ordinary name
            // gives false.
            IsLegacyConnection = Guid.TryParse(MissingConnectionName, out _);

            _cleanUp = _connectionService.TenantConnections
                .Connect(x => x.ConnectionType.EqualsIgnoreCase(_activity.ConnectionTypeName), true)
                .Sort(SortExpressionComparer<SmartConnection>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _smartConnections)
                .Subscribe();

            // Emits whether SelectedItem is non-null, so EditConnection is enabled only while a
            // connection is selected.
            var connectionSelected = this.WhenAny(x => x.SelectedItem, x => x.Value != null);
            NewConnection = ReactiveCommand.Create(ShowAddSmartConnectionDialog);
            EditConnection = ReactiveCommand.Create(ShowUpdateSmartConnectionDialog, connectionSelected);
            // The command parameter is passed straight to the dialog service's import dialog.
            Import = ReactiveCommand.Create<bool?>(dialogService.ShowImportSmartConnectionsDialog);

            // Ensure buttons update
            this.RaisePropertyChanged(nameof(SelectedItem));

            // Validating once here records the starting state, in which SelectedItem is null and
            // the NotNull rule fails.
            ValidationResult = TheValidator.Validate(this);
        }

        public string ActivityName => _activity.Name;

        /// <summary>
        /// Falls back to an empty string while nothing is selected.
        /// </summary>
        public string ConnectionName => SelectedItem?.Name ?? String.Empty;

        public string ConnectionTypeName { get; }

        public ReactiveCommand<Unit, Unit> EditConnection { get; }

        public ICommand Import { get; }

        public bool IsLegacyConnection { get; }

        public string MissingConnectionName { get; }

        public ReactiveCommand<Unit, Unit> NewConnection { get; }

        public SmartConnection SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public ReadOnlyObservableCollection<SmartConnection> SmartConnections => _smartConnections;

        public bool UpdateAllActivities
        {
            get => _updateAllActivities;
            set => this.RaiseAndSetIfChanged(ref _updateAllActivities, value);
        }

        /// <inheritdoc/>
        protected override void Dispose(Boolean disposing)
        {
            _cleanUp.Dispose();

            base.Dispose(disposing);
        }

        protected override Task<Boolean?> DoSave()
        {
            // SelectedItem is assumed non-null here, as the validator's NotNull rule requires.
            _activity.ConnectionName = SelectedItem.Name;

            if (UpdateAllActivities)
            {
                // The current activity is excluded by reference, since it was just updated. The
                // old name is the value captured at construction. Matching is ordinal and
                // case-sensitive, unlike the case-insensitive type filter on the list, so an
                // activity whose type or name differs only in case keeps its name. For example,
                // two other activities with the same type and old name "X" are both renamed, but
                // one named "x" is not.
                var toUpdate = _activity.Runbook.Activities
                    .OfType<ISmartActivityViewModel>()
                    .Where(x => !ReferenceEquals(x, _activity)
                                && ConnectionTypeName.Equals(x.ConnectionTypeName, StringComparison.Ordinal)
                                && MissingConnectionName.Equals(x.ConnectionName, StringComparison.Ordinal));

                foreach (var activity in toUpdate)
                {
                    activity.ConnectionName = SelectedItem.Name;
                }
            }

            return Task.FromResult<Boolean?>(true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await TheValidator.ValidateAsync(this);
        }

        private void ShowAddSmartConnectionDialog()
        {
            // When the add dialog returns no connection, as on cancel, the current selection is
            // kept.
            var connectionType = _connectionService.GetConnectionType(_activity.ConnectionTypeName);
            var result         = _dialogService.ShowAddSmartConnectionDialog(connectionType);

            if (result.HasValue)
            {
                SelectedItem = result.Value;
            }
        }

        private void ShowUpdateSmartConnectionDialog()
        {
            // EnsureArg throws on a null selection, and the command's enable condition normally
            // prevents that call.
            var selectedItem = EnsureArg.IsNotNull(SelectedItem, nameof(SelectedItem));
            var result       = _dialogService.ShowUpdateSmartConnectionDialog(selectedItem);

            if (result.HasValue)
            {
                SelectedItem = result.Value;
            }
        }

        public sealed class Validator : AbstractValidator<ResolveSmartConnectionViewModel>
        {
            public Validator()
            {
                RuleFor(x => x.SelectedItem).NotNull();
            }
        }
    }
}
