/*
 * Wraps a ParameterSet for display, computing its display name and formatted syntax once at
 * construction.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ParameterSetViewModel : ReactiveObject, IParameterSetViewModel
    {
        private static readonly ParameterSetSyntaxFormatter Formatter = new ParameterSetSyntaxFormatter();
        /// <summary>
        /// A set with this name is shown as "Default"; every other name is shown unchanged. Syntax
        /// comes from the shared formatter, using the command name.
        /// </summary>
        private const string DefaultParameterSet = "__AllParameterSets";

        public ParameterSetViewModel(string commandName, ParameterSet parameterSet)
        {
            Model = parameterSet.EnsureArg(nameof(parameterSet)).IsNotNull().Value;
            DisplayName = parameterSet.Name == DefaultParameterSet ? "Default" : parameterSet.Name;
            Syntax = Formatter.Format(commandName, parameterSet.Syntax);
        }

        public ParameterSet Model { get; }

        public string DisplayName { get; }

        public string Syntax { get; }
    }
}
