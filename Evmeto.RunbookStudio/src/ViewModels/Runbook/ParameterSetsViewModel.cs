/*
 * Builds the parameter-set group for a command activity: one view model per parameter set, keyed
 * by name. It preselects the set the activity currently names, then writes the name of each new
 * selection back to the activity's ParameterSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ParameterSetsViewModel : GroupViewModel
    {
        private readonly IDictionary<string, IParameterSetViewModel> _parameterSets;
        private IParameterSetViewModel _selectedItem;

        public ParameterSetsViewModel(ICommandActivityViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory) : base(messageService, "Parameter Sets")
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Icon = Glyphs.GearLarge;
            // ToDictionary throws if two parameter sets share a name, so names must be unique per
            // activity.
            _parameterSets = parent.ParameterSets.ToDictionary(x => x.Name, x => viewModelFactory.CreateParameterSetViewModel(parent.Name, x));

            // If the stored name is empty or matches no set, SelectedItem stays null.
            var selectedParameterSetName = parent.ParameterSet;
            if (selectedParameterSetName.IsNotNullOrEmpty())
            {
                IParameterSetViewModel selectedParameterSetViewModel;
                if (_parameterSets.TryGetValue(selectedParameterSetName, out selectedParameterSetViewModel))
                {
                    SelectedItem = selectedParameterSetViewModel;
                }
            }

            // Skip(1) prevents writing back the preselected value at subscription; clearing the
            // selection writes null to the activity.
            this.WhenAnyValue(x => x.SelectedItem)
                .Skip(1)
                .Subscribe(x => parent.ParameterSet = x?.Model.Name);
        }

        public IParameterSetViewModel SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public IEnumerable<IParameterSetViewModel> ParameterSets => _parameterSets.Values;
    }
}
