/*
 * Edits one filter condition of a smart activity: the user picks a filter from the parent's list,
 * a relation and a data source kind, and each choice is written back into the wrapped FilterValue.
 * The constructor wires reactive pipelines in which the selected filter narrows the relation and
 * data source lists. Changes to the operation, the data source kind and the designer's value each
 * reach a handler that updates Value, refreshes Description and marks the parent changed. Value
 * and the current DataSourceDesigner are the shared state; the designer is rebuilt on each change
 * of data source kind. The parent's validation result is filtered down to this Value to set
 * IsInvalid and ErrorMessage.
 */
#region Imports

using DynamicData;
using DynamicData.Binding;

using EnsureThat;

using FluentValidation.Results;

using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces.Services;
using Evmeto.RunbookStudio.Models;

using MoreLinq;

using NLog;

using ReactiveUI;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

#endregion

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class SmartFilterViewModel : ReactiveObject, ISmartFilterViewModel, IDisposable
    {
        /// <summary>
        /// Owns the subscriptions, the two source lists and the current designer, so a single
        /// Dispose releases them all.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly ReadOnlyObservableCollection<KeyValuePair<Relations, string>> _visibleRelations;
        private readonly ReadOnlyObservableCollection<DataSourceType> _availableDataSources;

        private readonly ReadOnlyObservableCollection<SmartFilter> _filters;
        private readonly ObservableAsPropertyHelper<string> _typeName;
        private readonly ObservableAsPropertyHelper<string> _hint;
        private readonly ISmartActivityViewModel _parent;

        private IDataSourceViewModel _dataSourceDesigner;
        private SmartFilter _selectedFilter;
        private Relations _selectedOperation;
        private DataSourceType? _dataSourceType;
        private string _description;
        private bool _isExpanded;
        private bool _isInvalid;
        private string _errorMessage;

        /// <summary>
        /// All three arguments are checked for null before any pipeline is built, since every
        /// handler below relies on them.
        /// </summary>
        public SmartFilterViewModel(FilterValue filterValue, ISmartActivityViewModel parent, IViewModelFactory viewModelFactory)
        {

            _parent = EnsureArg.IsNotNull(parent, nameof(parent));
            _viewModelFactory = EnsureArg.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            Value = EnsureArg.IsNotNull(filterValue, nameof(filterValue));

            Description = FormatFilterDescription();

            // Removal is left to the parent, which owns the list of filter values.
            Delete = ReactiveCommand.Create(() => { _parent.DeleteFilter(Value); });

            // WhenAnyValue emits the current value on subscribe; Skip(1) drops that initial null
            // so the filter-driven pipelines start only once a filter is assigned.
            var filter = this.WhenAnyValue(x => x.SelectedFilter)
              .Skip(1);

            // After each change to the parent's filters, the rebound list is searched for the
            // entry whose Id matches Value.Id and that entry becomes SelectedFilter; no match
            // gives null.
            _parent.Filters
              .Connect()
              .Sort(SortExpressionComparer<SmartFilter>.Ascending((x) => { return x.DisplayName; }))
              .ObserveOn(RxApp.MainThreadScheduler)
              .Bind(out _filters)
              .Select((_) => { return Filters.FirstOrDefault((x) => Value.Id == x.Id); })
              .BindTo(this, x => x.SelectedFilter)
              .DisposeWith(_cleanUp);

            // Dual with raciness, we need the relations to come back on the UI thread, but
            // once we break out to track the selections, we need to preserve the original
            // context.
            var orderedRelations = new SourceList<Relations>()
              .DisposeWith(_cleanUp);

            // Starts from every Relations member; the filter below decides which of them are shown
            // for the selected filter.
            orderedRelations.AddRange(Enum.GetValues(typeof(Relations)).Cast<Relations>());
            orderedRelations
               .Connect()
               .Filter(filter.Select(x => { return BuildRelationFilter(x); }))
               .Transform(relation => new KeyValuePair<Relations, string>(relation, relation.GetFriendlyName()), false)
               .ObserveOnMainThread()
               .Bind(out _visibleRelations)
               .Do(_ => SelectedOperation = Value.Operation)
               .Subscribe();

            // Starts from every DataSourceType member; BuildDataSourceFilter narrows them for the
            // selected filter and the result is sorted by enum value.
            var allowedDataSources = new SourceList<DataSourceType>()
              .DisposeWith(_cleanUp);

            allowedDataSources.AddRange(Enum.GetValues(typeof(DataSourceType)).Cast<DataSourceType>());
            allowedDataSources
               .Connect()
               .Filter(filter.Select(x => { return BuildDataSourceFilter(x); }))
               .Sort(SortExpressionComparer<DataSourceType>.Ascending((x) => { return x; }))
               .ObserveOnMainThread()
               .Bind(out _availableDataSources)
               .Do(_ => { DataSourceType = DataSourceTypeHelpers.GetTypeCode(Value.DataSource); })
               .Subscribe();

            // The extra Skip(1) ignores the first selection, which comes from matching Value.Id
            // and must not reset the stored value.
            filter
               .Skip(1)
               .ObserveOnMainThread()
               .Subscribe((x) =>
               {
                   OnFilterChanged();
               });

            // Each Skip(1) below ignores the initial value, so handlers run only on later changes.
            this.WhenAnyValue(x => x.SelectedOperation)
               .Skip(1)
               .Subscribe((_) =>
               {
                   OnFilterOperationChanged();
               });

            this.WhenAnyValue(x => x.DataSourceType)
               .Skip(1)
               .Subscribe((_) =>
               {
                   OnDataSourceChanged();
               });

            // This chain also fires when DataSourceDesigner is replaced, which copies the new
            // designer's data source into Value.
            this.WhenAnyValue(x => x.DataSourceDesigner.DataSource)
                .Skip(1)
                .Subscribe((_) =>
                {
                    OnDataSourceValueChanged();
                });

            // Null selections are dropped, so Name keeps the last selected filter's display name.
            _name = filter
                .Where(x => x != null)
                .Select(x => x.DisplayName)
                .ToProperty(this, x => x.Name)
                .DisposeWith(_cleanUp);

            _typeName = filter
               .Select(_ =>
               {
                   return ResolveTypeName();
               })
               .ToProperty(this, x => x.TypeName)
               .DisposeWith(_cleanUp);

            _hint = filter
               .Select(filter => filter?.Description ?? string.Empty)
               .ToProperty(this, x => x.Hint)
                .DisposeWith(_cleanUp);

            // Expansion state is kept by the parent, keyed by the FilterValue.
            this.WhenAnyValue(x => x.IsExpanded)
                .Skip(1)
                .Subscribe(isExpanded =>
                {
                    _parent.MarkExpanded(filterValue, isExpanded);
                });

            // Every change of the parent's validation result is rechecked for errors that belong
            // to this filter.
            parent
                    .WhenAnyValue(x => x.ValidationResult)
                    .Subscribe(ValidationChanged)
                    .DisposeWith(_cleanUp);

        }

        // Returns the filter type name, string if fixed choices are used.
        // This is because the choices have to be strings.
        public string ResolveTypeName()
        {
            if (SelectedFilter == null) { return string.Empty; }

            // For example, a filter with TypeName System.Int32 and a non-empty Values list reports
            // System.String here.
            if (SelectedFilter.Values.Any()) { return typeof(string).FullName; }

            return SelectedFilter.TypeName;
        }

        public FilterValue Value { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }
        public string Description { get => _description; private set => this.RaiseAndSetIfChanged(ref _description, value); }
        public string ErrorMessage { get => _errorMessage; private set => this.RaiseAndSetIfChanged(ref _errorMessage, value); }
        public bool IsExpanded { get => _isExpanded; set => this.RaiseAndSetIfChanged(ref _isExpanded, value); }
        public bool IsInvalid { get => _isInvalid; private set => this.RaiseAndSetIfChanged(ref _isInvalid, value); }
        public string TypeName => _typeName.Value;
        public string Name => _name.Value;
        public string Hint => _hint.Value;
        public ReadOnlyObservableCollection<DataSourceType> DataSources => _availableDataSources;
        public ReadOnlyObservableCollection<SmartFilter> Filters => _filters;
        public ReadOnlyObservableCollection<KeyValuePair<Relations, string>> Operations => _visibleRelations;

        public IDataSourceViewModel DataSourceDesigner { get => _dataSourceDesigner; private set => this.RaiseAndSetIfChanged(ref _dataSourceDesigner, value); }

        public DataSourceType? DataSourceType { get => _dataSourceType; set => this.RaiseAndSetIfChanged(ref _dataSourceType, value); }

        public Relations SelectedOperation { get => _selectedOperation; set => this.RaiseAndSetIfChanged(ref _selectedOperation, value); }

        public SmartFilter SelectedFilter { get => _selectedFilter; set => this.RaiseAndSetIfChanged(ref _selectedFilter, value); }

        private static Func<Relations, bool> BuildRelationFilter(SmartFilter smartFilter)
        {
            return (x) =>
            {
                // Bitwise test: a relation is shown only if all its bits are in the filter's
                // Relations. With no filter the lifted result is null, so nothing is shown; a
                // zero-valued member would pass for any selected filter.
                var operationAppliesToFilter = smartFilter?.Relations & x;

                return operationAppliesToFilter == x;
            };
        }

        private Func<DataSourceType, bool> BuildDataSourceFilter(SmartFilter smartFilter)
        {
            return (DataSourceType dataSourceType) => {

                // With no filter selected, no data source kind is offered.
                if (smartFilter == null) { return false; }

                // A type name that cannot be resolved falls back to object, which then only
                // matches the kinds that do not depend on type.
                var filterValueType = Type.GetType(SelectedFilter.TypeName) ?? typeof(object);

                // ActivityOutput needs an enclosing activity, so it is hidden at the root;
                // RunbookParameter needs at least one runbook parameter; any kind not listed is
                // hidden.
                switch (dataSourceType)
                {
                    case Helpers.DataSourceType.NotConfigured:
                    case Helpers.DataSourceType.PowerShellExpression:
                    case Helpers.DataSourceType.VariableAsset:
                        return true;
                    case Helpers.DataSourceType.EmptyStringConstantValue:
                        return filterValueType == typeof(string);
                    case Helpers.DataSourceType.ActivityOutput:
                        return !_parent.IsRoot;
                    case Helpers.DataSourceType.ConstantValue:
                        return filterValueType.IsConstantValueDataSourceSupported();
                    case Helpers.DataSourceType.RunbookParameter:
                        return _parent.Runbook.Parameters.Count > 0;
                    default:
                        return false;
                }
            };
        }

        public IDataSource ResolveDataSource()
        {
            // The stored data source is kept only when its kind matches the selected kind; a null
            // DataSourceType never matches, so a default is built.
            bool exactType = Value.DataSource.GetTypeCode().Equals(DataSourceType);

            if (exactType) { return Value.DataSource; }

            return CreateDefaultDataSource();
        }

        private void OnFilterChanged()
        {
            // Reselecting the filter already stored in Value, such as after the parent's list is
            // rebound, must not wipe its operation and data source.
            if (SelectedFilter == null || SelectedFilter.Id.Equals(Value.Id, StringComparison.Ordinal)) { return; }

            var defaultRelation = SelectedFilter.Relations.GetDefault();

            Value.Id = SelectedFilter.Id;
            Value.DataSource = new NullDataSource();
            Value.Operation = defaultRelation;

            // This raises OnFilterOperationChanged, which returns early because Value.Operation
            // already holds the default.
            SelectedOperation = defaultRelation;
            // Setting NotConfigured runs OnDataSourceChanged, which rebuilds the designer around
            // the NullDataSource assigned above. When it is already NotConfigured no change is
            // raised, so the designer is rebuilt directly.
            if (DataSourceType == Helpers.DataSourceType.NotConfigured) { OnDataSourceChanged(); }
            DataSourceType = Helpers.DataSourceType.NotConfigured;
            Description = FormatFilterDescription();

            _parent.MarkChanged(true);
        }
        private void OnFilterOperationChanged()
        {
            // The guard keeps restores from the model, such as after a relation list rebind, from
            // marking the parent changed.
            if (Value.Operation == SelectedOperation) { return; }

            Value.Operation = SelectedOperation;
            Description = FormatFilterDescription();

            _parent.MarkChanged(true);
        }

        private void OnDataSourceValueChanged()
        {
            Value.DataSource = DataSourceDesigner.DataSource;
            Description = FormatFilterDescription();

            _parent.MarkChanged(true);
        }

        private string FormatFilterDescription()
        {
            // The operation's friendly name is followed by the data source's string form,
            // separated by a space.
            return $"{Value.Operation.GetFriendlyName()} {Value.DataSource}";
        }

        private void OnDataSourceChanged()
        {
            IDataSource resolvedDataSource = ResolveDataSource();

            // CompositeDisposable.Remove also disposes the removed designer, so the old one stops
            // emitting into Value.
            if (DataSourceDesigner != null) { _cleanUp.Remove(DataSourceDesigner); }

            DataSourceDesigner = _viewModelFactory.CreateDataSourceViewModel(_parent.Model, SelectedFilter, resolvedDataSource);

            // Adding the new designer ties its lifetime to this view model's Dispose.
            _cleanUp.Add(DataSourceDesigner);
        }

        private IDataSource CreateDefaultDataSource()
        {
            // A constant starts at the default of the filter's underlying type, such as 0 for an
            // integer type; other kinds build their own data source, and a null kind gives
            // NullDataSource.Instance.
            return DataSourceType switch
            {
                Helpers.DataSourceType.ConstantValue => new ConstantValueDataSource(TypeHelper.GetUnderlyingTypeFromName(SelectedFilter.TypeName)?.GetDefaultValue()) { TypeName = SelectedFilter.TypeName },
                _ => DataSourceType?.CreateDataSource() ?? NullDataSource.Instance
            };
        }

        private void ValidationChanged(ValidationResult validationResult)
        {
            // Only failures whose attempted value is this exact FilterValue instance are kept; a
            // null result counts as valid.
            var errors = validationResult?.Errors
                    .Where((x) => x.AttemptedValue == Value)
                    .ToList();

            if (errors is not null and { Count: > 0 })
            {
                IsInvalid = true;
                // Each failure's string form is joined on its own line.
                ErrorMessage = string.Join(Environment.NewLine, errors);
            }
            else
            {
                IsInvalid = false;
                ErrorMessage = string.Empty;
            }
        }
        public void Dispose()
        {
            // This also disposes the current designer, since it is held in _cleanUp.
            _cleanUp.Dispose();
        }
    }
}
