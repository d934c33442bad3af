/*
 * Lists a smart activity's outputs sorted by display name and turns the user's choice into an
 * OutputPathInfo in Result. The output whose display name equals path, ignoring case, is
 * preselected; if none matches, nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class SmartActivityOutputViewModel : ReactiveObject, IInvocationActivityOutputPathViewModel
    {
        private readonly List<SmartOutput> _properties;

        private Optional<OutputPathInfo> _result;
        private SmartOutput _selectedProperty;

        public SmartActivityOutputViewModel(IEnumerable<SmartOutput> outputs, string path)
        {
            _properties = new List<SmartOutput>(outputs.OrderBy(x => x.DisplayName));

            SelectedProperty = _properties.FirstOrDefault(x => x.DisplayName.EqualsIgnoreCase(path));

            // Skip(1) drops the value emitted for the preselection, so Result keeps its default
            // until the user changes the selection. Each later choice yields that output's display
            // name and type name.
            this.WhenAnyValue(x => x.SelectedProperty)
                .Skip(1)
                .Select(property => Optional<OutputPathInfo>.Create(new OutputPathInfo(property.DisplayName, property.TypeName)))
                .BindTo(this, x => x.Result);
        }

        public Optional<OutputPathInfo> Result
        {
            get => _result;
            private set => this.RaiseAndSetIfChanged(ref _result, value);
        }

        public IEnumerable<SmartOutput> Properties => _properties;

        public SmartOutput SelectedProperty
        {
            get => _selectedProperty;
            set => this.RaiseAndSetIfChanged(ref _selectedProperty, value);
        }
    }
}
