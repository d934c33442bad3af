/*
 * Describes a runbook that another runbook can invoke: its command name and the parameters it
 * takes. The parameters live in a list created on first use, the copy constructor copies each one,
 * and visitor Accept methods dispatch to the matching Visit overload.
 */
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    public sealed class InvokeRunbookActivityType : InvocationActivityType
    {
        private IList<Parameter> _parameters;

        [JsonConstructor]
        public InvokeRunbookActivityType(string commandName) : base(commandName)
        {
        }

        public InvokeRunbookActivityType(InvokeRunbookActivityType other) : base(other)
        {
            EnsureArg.IsNotNull(other, nameof(other));
            // Each Parameter is rebuilt through its copy constructor, so editing a copy's
            // parameters leaves the source unchanged.
            Parameters = other.Parameters.Select(x => new Parameter(x)).ToList();
        }

        /// <summary>
        /// The setter copies the incoming sequence into a new list and accepts null. Null resets
        /// the list so the getter creates an empty one on the next read, unlike the base
        /// OutputTypes setter, which throws on null.
        /// </summary>
        public IList<Parameter> Parameters
        {
            get => _parameters ?? (_parameters = new List<Parameter>());
            set => _parameters = value?.ToList();
        }

        public override void Accept(IInvocationActivityTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(IInvocationActivityTypeVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            return CommandName;
        }
    }
}
