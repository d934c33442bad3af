/*
 * Drives a choice-type smart-activity parameter. Its options come from the parameter's Values and
 * its initial selection from the value the parent stores for the parameter's Id. Optional
 * parameters get an extra "(None)" option whose value is an empty string. Each later selection is
 * assigned back to the parent and then triggers the parent's Refresh command.
 */
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    [UsedImplicitly]
    public class SmartPropertyViewModel : SmartPropertyViewModelBase
    {
        private static readonly SmartOption NoneSelected = new SmartOption(string.Empty, "(None)");

        private readonly List<SmartOption> _values;

        public SmartPropertyViewModel(ISmartActivityViewModel parent, Parameter property)
            : base(property)
        {
            EnsureArg.IsNotNull(parent, nameof(parent));
            EnsureArg.IsNotNull(property, nameof(property));

            // Copying into a new list lets the "(None)" option be added without altering
            // property.Values.
            _values = new List<SmartOption>(property.Values);

            parent.TryGetSmartValue(property.Id, out string foundValue);

            if (IsMandatory)
            {
                Value = foundValue;
            }
            else
            {
                _values.Add(NoneSelected);
                // An optional parameter with no stored value starts on the "(None)" option.
                Value = foundValue.IsNullOrEmpty() ? NoneSelected.Value : foundValue;
            }

            // Skip(1) keeps the constructor's own assignment from being written back and
            // refreshing the parent.
            this.WhenAnyValue(x => x.Value)
                .Skip(1)
                .ThrottleUserInput()
                .Do(x => 
                    parent.AssignSmartValue(Id, x?.ToString())
                )
                .Select(_ => Unit.Default)
                .InvokeCommand(parent.Refresh);
        }

        public IEnumerable<SmartOption> Values => _values;
    }
}
