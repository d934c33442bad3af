using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Information about how a module is sourced from when discovering the activities it contains
    /// </summary>
    public sealed class DiscoveryInfo
    {
        /// <summary>
        /// Name of the module
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Cloud GUID for the module
        /// </summary>
        public Guid? ModuleId { get; set; }

        /// <summary>
        /// Name of the .NET assembly used for discovery
        /// </summary>
        public string DiscoveryAssembly { get; set; }

        /// <summary>
        /// Fully qualified (with namespace) class name used for discovery
        /// </summary>
        public string DiscoveryClass { get; set; }

        /// <summary>
        /// Path to the directory where the discovery .NET assembly can be found
        /// </summary>
        public string DiscoveryAssemblyPath { get; set; }

        /// <summary>
        /// Schema version
        /// </summary>
        public string SchemaVersion { get; set; }

        /// <summary>
        /// Names of commands to be discovered
        /// </summary>
        public List<string> CommandActivities
        {
            // Created on first read, so the getter never returns null, even after null was
            // assigned.
            get { return _commandActivities ?? (_commandActivities = new List<string>()); }
            // Stores the caller's list itself, so the caller's later edits show through.
            set { _commandActivities = value; }
        }

        private List<string> _commandActivities;
    }
}
