using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The connection type that an integration module declares in its -Automation.json or
    /// -Connection.json file.
    /// </summary>
    public sealed class ConnectionType
    {
        private List<ConnectionField> _connectionFields;

        /// <summary>
        /// Gets or sets the name of the connection type.
        /// </summary>
        public string ConnectionTypeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the module that declares it.
        /// </summary>
        public string IntegrationModuleName { get; set; }

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        public List<ConnectionField> ConnectionFields
        {
            get => _connectionFields ?? (_connectionFields = new List<ConnectionField>());
            set => _connectionFields = value;
        }

        /// <inheritdoc />
        public override string ToString() => ConnectionTypeName;
    }
}
