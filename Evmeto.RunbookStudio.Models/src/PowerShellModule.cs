/*
 * Holds descriptive data for one PowerShell module, including its command names, publisher,
 * connection and discovery settings, path and version, and shows its name as text.
 */
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    public sealed class PowerShellModule
    {
        public PowerShellModule(string name)
        {
            Name = name;
        }
        public List<string> Commands
        {
            // Builds an empty list on first read, so the getter never returns null, even after the
            // setter is given null.
            get { return _commands ?? (_commands = new List<string>()); }
            set { _commands = value; }
        }
        private List<string> _commands;
        public string CompanyName { get; set; }
        public ConnectionType ConnectionType { get; set; }
        public DiscoveryInfo DiscoveryType { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Version { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
