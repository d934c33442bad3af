using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// An activity type defining a PowerShell command.
    /// </summary>
    public sealed class CommandActivityType : InvocationActivityType
    {
        private List<ParameterSet> _parameterSets;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActivityType"/> class.
        /// </summary>
        /// <param name="moduleName">The name of the module that defines the command.</param>
        /// <param name="commandName">The name of the command.</param>
        [JsonConstructor]
        public CommandActivityType(string moduleName, string commandName, IEnumerable<ParameterSet> parameterSets = null) 
            : base(commandName)
        {
            ModuleName = moduleName;
            // Null stays null here and the getter later turns it into an empty list.
            ParameterSets = parameterSets?.ToList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActivityType"/> class.
        /// </summary>
        /// <param name="other">The instance to copy.</param>
        public CommandActivityType(CommandActivityType other) 
            : base(other)
        {
            ModuleName = other.ModuleName;

            // Each parameter set is copied rather than shared; the getter creates the empty target
            // list first.
            ParameterSets.AddRange(other.ParameterSets.Select(x => new ParameterSet(x)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActivityType"/> class.
        /// </summary>
        public CommandActivityType(PowerShellCommand command) : base(command?.Name)
        {
            EnsureThat.Ensure.Any.IsNotNull(command, nameof(command));
            ModuleName = command.ModuleName;
            // The setter copies the list, so later changes to the command's list do not reach this
            // type.
            ParameterSets = command.ParameterSets;
            OutputTypes = command.OutputTypes;
        }
        
        /// <summary>
        /// Gets the name of the module that defines the command.
        /// </summary>
        public string ModuleName { get; }

        /// <summary>
        /// Gets the command's parameter sets.
        /// </summary>
        public List<ParameterSet> ParameterSets
        {
            // Created on first read, so callers never see null and can add entries directly.
            get => _parameterSets ?? (_parameterSets = new List<ParameterSet>());
            // Assigning a list stores a copy; the caller's list is not kept.
            set => _parameterSets = value?.ToList();
        }

        /// <summary>
        /// Returns the default parameter set for this command, falling back to the first
        /// parameter set, or null if the command has no parameter sets.
        /// </summary>
        public ParameterSet GetDefaultParameterSet()
        {
            // Fallback order: flagged default, then a set named Default, then __AllParameterSets
            // (both matched ignoring case), then the first set. With no sets the result is null.
            var paramset = ParameterSets.FirstOrDefault(x => x.IsDefault);
            if (paramset == null)
            {
                paramset = ParameterSets.FirstOrDefault(x => x.Name.Equals("Default", StringComparison.OrdinalIgnoreCase));
            }

            if (paramset == null)
            {
                paramset = ParameterSets.FirstOrDefault(x => x.Name.Equals("__AllParameterSets", StringComparison.OrdinalIgnoreCase));
            }

            if (paramset == null)
            {
                paramset = ParameterSets.FirstOrDefault();
            }

            return paramset;
        }

        /// <summary>
        /// Accepts an <see cref="IInvocationActivityTypeVisitor" />.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInvocationActivityTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Accepts an <see cref="IInvocationActivityTypeVisitor{T}" />.
        /// </summary>
        /// <typeparam name="T">The visitor return type.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns>
        /// The result of visiting this <see cref="IInvocationActivityTypeVisitor{T}" /> instance.
        /// </returns>
        public override T Accept<T>(IInvocationActivityTypeVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return CommandName + " (" + ModuleName + ")";
        }
    }
}
