/*
 * Base for activity types identified by a command name, with a list of output type names and
 * visitor Accept methods that subclasses implement for double dispatch.
 */
using System.Collections.Generic;
using System.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.Models
{
    public abstract class InvocationActivityType
    {
        private ICollection<string> _outputTypes;
        public abstract void Accept(IInvocationActivityTypeVisitor visitor);
        public abstract T Accept<T>(IInvocationActivityTypeVisitor<T> visitor);
        protected InvocationActivityType(string commandName)
        {
            // Ensure rejects a null or empty name and returns the value it checked, so the
            // assignment happens only for a valid name.
            CommandName = Ensure.String.IsNotNullOrEmpty(commandName);
        }

        protected InvocationActivityType(InvocationActivityType other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));
            CommandName = other.CommandName;
            OutputTypes = new List<string>(other.OutputTypes);
        }

        public string CommandName { get; set; }

        public ICollection<string> OutputTypes
        {
            // Created on first read, so the getter never returns null. The setter copies the
            // incoming sequence into a new list, which means later changes to the caller's
            // collection do not show here; ToList throws ArgumentNullException on null.
            get => _outputTypes ?? (_outputTypes = new List<string>());
            set => _outputTypes = value.ToList();
        }
    }
}
