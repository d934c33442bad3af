/*
 * Projects the parent activity's filter values into one view model per value, bound on the UI
 * thread, and exposes commands that forward every edit to the parent. The list never adds or
 * removes items itself; it only reacts to the parent's change stream, so Filters follows
 * FilterValues.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// The filter conditions of a smart activity, one <see cref="ISmartFilterViewModel"/> per
    /// condition, in the order the user entered them. Adding and removing go through the parent
    /// activity, which owns the conditions.
    /// </summary>
    public sealed class SmartFilterListViewModel : GroupViewModel
    {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<ISmartFilterViewModel> _filters;
        private readonly ISmartActivityViewModel _parent;
        private ISmartFilterViewModel _selectedItem;

        public SmartFilterListViewModel(ISmartActivityViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base(messageService, "Filters")
        {
            _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Icon = Glyphs.FilterLarge;

            // Transform creates a view model per value, and DisposeMany disposes each one when its
            // value leaves the source or the pipeline is torn down. ObserveOn comes before Bind so
            // the bound collection changes on the UI thread.
            _parent.FilterValues
                .Connect()
                .Transform(x => viewModelFactory.CreateSmartFilterViewModel(_parent, x))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _filters)
                .Subscribe()
                .DisposeWith(_cleanUp);

            var hasSelection = this.WhenAnyValue(x => x.SelectedItem).Select(x => x != null);
            // This counts the parent's source values rather than the bound list, so the commands
            // follow the source directly.
            var hasFilters = _parent.FilterValues.CountChanged.Select(x => x > 0);

            Add = ReactiveCommand.Create(_parent.AddFilterCondition);
            // The selected view model's Value is passed, since the parent deletes by value. The
            // command is only enabled while something is selected.
            Remove = ReactiveCommand.Create(() => { _parent.DeleteFilter(SelectedItem.Value); }, hasSelection);
            // RemoveAll, CollapseAll and ExpandAll are enabled only while the parent holds at
            // least one filter value.
            RemoveAll = ReactiveCommand.Create(_parent.DeleteAllFilters, hasFilters);
            CollapseAll = ReactiveCommand.Create(() => SetExpanded(false), hasFilters);
            ExpandAll = ReactiveCommand.Create(() => SetExpanded(true), hasFilters);

            Add.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);
            Remove.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);
            RemoveAll.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);
        }

        public ReadOnlyObservableCollection<ISmartFilterViewModel> Filters => _filters;

        public ISmartFilterViewModel SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public ReactiveCommand<Unit, Unit> Add { get; }

        public ReactiveCommand<Unit, Unit> Remove { get; }

        public ReactiveCommand<Unit, Unit> RemoveAll { get; }

        public ReactiveCommand<Unit, Unit> CollapseAll { get; }

        public ReactiveCommand<Unit, Unit> ExpandAll { get; }

        private void SetExpanded(bool isExpanded)
        {
            // This changes only the view models already in the bound list; filters added later
            // keep their own default state.
            foreach (var filter in Filters)
            {
                filter.IsExpanded = isExpanded;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The subscriptions are torn down, which disposes the filter view models, before the
            // base class cleans up.
            if (disposing)
            {
                _cleanUp.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
