using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A PowerShell command as the utility describes it: its module, output types and parameter sets.
    /// </summary>
    public sealed class PowerShellCommand
    {
        private List<string> _outputTypes;
        private List<ParameterSet> _parameterSets;

        /// <summary>
        /// Gets or sets the command name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the module that defines the command; null when it has none.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets the path of the module's file.
        /// </summary>
        public string ModulePath { get; set; }

        /// <summary>
        /// Gets or sets the module's GUID in hyphenated form.
        /// </summary>
        public string ModuleId { get; set; }

        /// <summary>
        /// Gets or sets the module's version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the assembly-qualified names of the command's output types.
        /// </summary>
        public List<string> OutputTypes
        {
            // Created lazily, so reading it never returns null.
            get => _outputTypes ?? (_outputTypes = new List<string>());
            set => _outputTypes = value;
        }

        /// <summary>
        /// Gets or sets the command's parameter sets.
        /// </summary>
        public List<ParameterSet> ParameterSets
        {
            get => _parameterSets ?? (_parameterSets = new List<ParameterSet>());
            set => _parameterSets = value;
        }
    }
}
