/*
 * Presents a smart activity of a graphical runbook to the designer. It copies the activity's
 * stored design parameters, filters and outputs, along with its filter values, into DynamicData
 * source collections, and exposes them to views as read-only caches and lists. Adding, deleting or
 * pruning filter conditions changes both the view list and the model's filter list. Changing
 * ConnectionName after construction writes it to the model and, when this activity is the
 * runbook's active element, invokes the inherited Refresh command. DoRefresh asks the discovery
 * service for a new design and rebuilds every collection from it through UpdateActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class SmartActivityViewModel : ParameterizedActivityViewModelBase, ISmartActivityViewModel
    {
        /// <summary>
        /// Maps a filter value's position in _filterValues to whether its row is expanded. Entries
        /// are keyed by index, not by value, and are not shifted when values are added or removed.
        /// </summary>
        private readonly Dictionary<int, bool> _expandedFilters = new Dictionary<int, bool>();
        /// <summary>
        /// Resolved from the discovery service on the first read of ConnectionType, not during
        /// construction.
        /// </summary>
        private readonly Lazy<ConnectionType> _connectionType;
        private readonly SourceCache<Parameter, string> _parameters;
        private readonly SourceCache<SmartFilter, string> _filters;
        /// <summary>
        /// A list rather than a keyed cache, because AddFilterCondition can add several conditions
        /// with the same filter id.
        /// </summary>
        private readonly SourceList<FilterValue> _filterValues;
        private readonly SourceCache<SmartOutput, string> _outputs;
        private readonly IDialogService _dialogService;
        private readonly IDiscoveryService _discoveryService;
        private readonly IDisposable _cleanUp;
        private readonly IViewModelFactory _viewModelFactory;
        private string _connectionName;

        public SmartActivityViewModel(IGraphicalRunbookViewModel runbook,
                                      SmartActivity activity,
                                      IDialogService dialogService,
                                      IDiscoveryService discoveryService,
                                      IMessageService messageService,
                                      IViewModelFactory viewModelFactory)
            : base(runbook, activity, messageService)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Ensure.Any.IsNotNull(activity, nameof(activity));

            _discoveryService = EnsureArg.IsNotNull(discoveryService, nameof(discoveryService));
            _dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            _parameters = new SourceCache<Parameter, string>(x => x.Id);
            // Seeded from the design stored on the model, so views show the last known design
            // before any refresh.
            _parameters.AddOrUpdate(Model.Design.Parameters);

            _filters = new SourceCache<SmartFilter, string>(x => x.Id);
            _filters.AddOrUpdate(Model.Design.Filters);

            _filterValues = new SourceList<FilterValue>();
            _filterValues.AddRange(Model.Filters);

            _outputs = new SourceCache<SmartOutput, string>(x => x.Id);
            _outputs.AddOrUpdate(Model.Design.Outputs);

            Outputs = _outputs.AsObservableCache();
            Parameters = _parameters.AsObservableCache();
            Filters = _filters.AsObservableCache();
            FilterValues = _filterValues.AsObservableList();

            Icon = runbook.GetIconUrl(this);
            IconToolTip = activity.ActivityType.ModuleName;

            // The lazy factory captures the module name now, so later reads of ConnectionType do
            // not go through Model.
            using (SuppressChangeNotifications())
            {
                var moduleName = Model.ActivityType.ModuleName;
                _connectionType = new Lazy<ConnectionType>(() => discoveryService.Modules.GetSmartConnectionType(moduleName));
                ConnectionName = Model.ConnectionId;
            }

            Reset = ReactiveCommand.Create(OnReset);

            // WhenAnyValue emits the current value on subscription, and Skip(1) drops it so
            // construction neither writes back nor refreshes. Every later change, including the
            // null set by Reset, is stored in Model.ConnectionId. A refresh follows only when this
            // activity is active.
            this.WhenAnyValue(x => x.ConnectionName)
                .Skip(1)
                .Do(x => Model.ConnectionId = x)
                .Where(_ => Runbook.ActiveElement == this)
                .Select(_ => Unit.Default)
                .InvokeCommand(Refresh);

            // Disposed together in Dispose.
            _cleanUp = new CompositeDisposable(_parameters, _filters, _filterValues);
        }

        public string ConnectionTypeName => Model.ActivityType.ModuleName;

        public string ChangedParameterName { get; private set; }

        public override string Name => Model.ActivityType.CommandName;

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            return _viewModelFactory.CreateTaskViewModel(this);
        }

        /// <summary>
        /// IndexOf uses equality on the current items. A value not in the list gets index -1, so
        /// all such values share one entry.
        /// </summary>
        public void MarkExpanded(FilterValue filterValue, bool isExpanded)
        {
            Ensure.Any.IsNotNull(filterValue, nameof(filterValue));
            var index = _filterValues.Items.IndexOf(filterValue);
            _expandedFilters[index] = isExpanded;
        }

        public bool IsExpanded(FilterValue filterValue)
        {
            Ensure.Any.IsNotNull(filterValue, nameof(filterValue));
            var index = _filterValues.Items.IndexOf(filterValue);
            // Rows with no recorded state read as collapsed.
            return _expandedFilters.TryGetValue(index, out var expanded) && expanded;
        }

        /// <summary>
        /// ChangedParameterName is cleared only after the design is fetched, so the id from the
        /// last AssignSmartValue goes with this request and not with later ones. The busy overlay
        /// closes when the using block exits, even if the request throws.
        /// </summary>
        public override async Task<Unit> DoRefresh()
        {
            using (ActivateBusyOverlay("Discovering " + Name))
            {
                Model.Design = await GetSmartDesignAsync();
                ChangedParameterName = string.Empty;
                UpdateActivity();
                return Unit.Default;
            }
        }

        /// <summary>
        /// Uses the filter whose display name sorts first. The new condition starts with that
        /// filter's default relation and a NullDataSource. With no filters in the design, nothing
        /// is added.
        /// </summary>
        public void AddFilterCondition()
        {
            var filter = Filters.Items.OrderBy(x => x.DisplayName).FirstOrDefault();
            if (filter == null)
            {
                return;
            }

            var defaultRelation = filter.Relations.GetDefault();
            var value = new FilterValue(filter.Id, defaultRelation, new NullDataSource());

            _filterValues.Add(value);
            Model.Filters.Add(value);

            MarkChanged(true);
        }

        /// <summary>
        /// Returns early when nothing changes: the stored non-empty value equals the new one
        /// ordinally, or nothing is stored and the new value is null or empty. For example, stored
        /// "a" with new "a" is skipped, but stored "a" with new null removes the key.
        /// </summary>
        public void AssignSmartValue(string id, string value)
        {
            if (TryGetSmartValue(id, out var smartValue) ? smartValue.Equals(value, StringComparison.Ordinal) : value.IsNullOrEmpty())
            {
                return;
            }

            if (value.IsNullOrEmpty())
            {
                Model.SmartValues.Remove(id);
            }
            else
            {
                Model.SmartValues[id] = value;
            }

            // Recorded so the next design request names the parameter that changed.
            ChangedParameterName = id;
            MarkChanged(true);
        }

        public string ConnectionName
        {
            get => _connectionName;
            set => this.RaiseAndSetIfChanged(ref _connectionName, value);
        }

        public ConnectionType ConnectionType => _connectionType.Value;

        /// <summary>
        /// Only a No answer cancels; any other dialog result deletes. Returns whether the condition
        /// was removed.
        /// </summary>
        public bool DeleteFilter(FilterValue filterValue)
        {
            if (ShowYesOrNo(CommonStrings.ConfirmDeleteFilterCondition) == System.Windows.MessageBoxResult.No)
            {
                return false;
            }

            _filterValues.Remove(filterValue);
            Model.Filters.Remove(filterValue);

            MarkChanged(true);
            return true;
        }

        /// <summary>
        /// Unlike DeleteFilter, this asks for no confirmation and does not call MarkChanged.
        /// </summary>
        public void DeleteAllFilters()
        {
            _filterValues.Clear();
            Model.Filters.Clear();
        }

        /// <summary>
        /// Repoints filter conditions bound to the renamed runbook parameter. The data sources are
        /// edited in place, and the match is culture-sensitive and case-sensitive.
        /// </summary>
        public override void RunbookParameterNameChanged(string oldName, string newName)
        {
            base.RunbookParameterNameChanged(oldName, newName);

            foreach (var filterValue in FilterValues.Items)
            {
                if (filterValue.DataSource is RunbookParameterDataSource dataSource &&
                    dataSource.ParameterName.Equals(oldName, StringComparison.CurrentCulture))
                {
                    dataSource.ParameterName = newName;
                }
            }
        }

        public override void ActivityNameChanged(string oldName, string newName)
        {
            base.ActivityNameChanged(oldName, newName);

            // Null names are treated as empty on both sides, so a data source with a null activity
            // name matches a null old name, and a null new name is stored as empty.
            oldName = oldName ?? string.Empty;

            foreach (var filterValue in FilterValues.Items)
            {
                if (filterValue.DataSource is ActivityOutputDataSource dataSource &&
                    (dataSource.ActivityName ?? string.Empty).Equals(oldName, StringComparison.CurrentCulture))
                {
                    dataSource.ActivityName = newName ?? string.Empty;
                }
            }
        }

        public IObservableCache<SmartFilter, string> Filters { get; }

        public IObservableList<FilterValue> FilterValues { get; }

        /// <summary>
        /// Yields null if the base model is not a SmartActivity.
        /// </summary>
        public new SmartActivity Model => base.Model as SmartActivity;

        public IObservableCache<SmartOutput, string> Outputs { get; }

        public ReactiveCommand<Unit, Unit> Reset { get; }

        /// <summary>
        /// A stored null or empty value counts as absent and returns false.
        /// </summary>
        public bool TryGetSmartValue(string id, out string value)
        {
            return Model.SmartValues.TryGetValue(id, out value) && value.IsNotNullOrEmpty();
        }

        public override void AddToFavorites()
        {
            _discoveryService.Favorites.Add(Model.ActivityType.ModuleName, Model.ActivityType.CommandName);
        }

        /// <summary>
        /// Retries only when a missing connection is resolved in the dialog, which must return
        /// true. A false or null answer, or any other RunbookStudioException (after showing its
        /// message), ends the loop. Then the current design, or an empty one if none is stored, is
        /// returned.
        /// </summary>
        private async Task<SmartDesign> GetSmartDesignAsync()
        {
            while (true)
            {
                try
                {
                    var result = await _discoveryService.DesignSmartActivityAsync(Model, ChangedParameterName);
                    // A design with neither outputs nor output types takes its output types from
                    // the command's discovery metadata instead.
                    if (result.Outputs.Any() || result.OutputTypes.Any())
                    {
                        return result;
                    }

                    var moduleName = Model.ActivityType.ModuleName;
                    var commandName = Model.ActivityType.CommandName;

                    var command = await _discoveryService.GetCommandAsync(moduleName, commandName);
                    result.OutputTypes.AddRange(command.OutputTypes);

                    return result;
                }
                catch (SmartConnectionNotFoundException)
                {
                    if (_dialogService.ShowResolveSmartConnectionDialog(this) is true)
                    {
                        continue;
                    }
                }
                catch (RunbookStudioException ex)
                {
                    _dialogService.ShowError(ex.Message);
                }

                break;
            }

            return Model.Design ?? new SmartDesign();
        }

        /// <summary>
        /// Clearing ConnectionName goes through the constructor's subscription, which stores null
        /// on the model and refreshes if this activity is active.
        /// </summary>
        private void OnReset()
        {
            if (_dialogService.ShowYesOrNo("Are you sure you want to reset the activity?") == System.Windows.MessageBoxResult.Yes)
            {
                ConnectionName = null;
            }
        }

        public override LinkType GetDefaultLinkType()
        {
            // Any outputs or output types mean the activity yields items, so links default to
            // pipeline. Otherwise they default to a sequence link.
            return Model.Design.Outputs.Any() || Model.Design.OutputTypes.Any() ? LinkType.Pipeline : LinkType.Sequence;
        }

        /// <summary>
        /// Rebuilds the view collections from Model.Design after a refresh. Filters must be
        /// replaced before filter values are pruned, because the pruning looks them up in _filters.
        /// </summary>
        private void UpdateActivity()
        {
            _parameters.Edit(cache =>
            {
                var parameters = Model.Design.Parameters;

                cache.Clear();
                cache.AddOrUpdate(parameters);

                // Smart values are reset to the defaults of cascading parameters only. A null
                // default is stored as null, which TryGetSmartValue treats as absent.
                Model.SmartValues.Clear();

                foreach (var parameter in parameters.Where(x => x.IsCascading))
                {
                    Model.SmartValues[parameter.Id] = parameter.DefaultValue?.ToString();
                }

                // Drops stored parameter values whose key no longer names a parameter in the new
                // design, and marks the activity changed if any were dropped.
                if (Model.Parameters.RemoveAll(value => !cache.Lookup(value.Key).HasValue) != 0)
                {
                    MarkChanged(true);
                }
            });

            _filters.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(Model.Design.Filters);
            });

            // Removes conditions whose filter id is gone from the new design, from both the view
            // list and the model. For example, if the design drops filter "Status", every
            // condition on "Status" is removed and the activity is marked changed.
            _filterValues.Edit(list =>
            {
                var toRemove = list.Where(x => !_filters.Lookup(x.Id).HasValue).ToList();
                if (!toRemove.Any())
                {
                    return;
                }

                list.Remove(toRemove);
                Model.Filters.Remove(toRemove);

                if (toRemove.Any())
                {
                    MarkChanged(true);
                }
            });

            // Outputs are replaced wholesale with the new design's outputs.
            _outputs.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(Model.Design.Outputs);
            });
        }

        protected override void Dispose(bool isDisposing)
        {
            // Source collections are disposed only on explicit disposal, before the base class
            // cleans up.
            if (isDisposing)
            {
                _cleanUp.Dispose();
            }

            base.Dispose(isDisposing);
        }
    }
}
