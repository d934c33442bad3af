/*
 * Base for smart property view models. Id, label, required flag and description are copied from
 * the Parameter once and never change. Only Value is mutable, and it raises a change notification
 * when it changes.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class SmartPropertyViewModelBase : ReactiveObject, ISmartPropertyViewModel
    {
        private object _value;

        protected SmartPropertyViewModelBase(Parameter property)
        {
            property.EnsureArg(nameof(property)).IsNotNull();
            Id = property.Id;
            Label = property.DisplayName;
            IsMandatory = property.IsRequired;
            Description = property.Description;
        }

        public string Id { get; }

        public string Description { get; }

        public bool IsMandatory { get; }

        public string Label { get; }

        public object Value { get => _value; set => this.RaiseAndSetIfChanged(ref _value, value); }
    }
}
