using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A connection that smart activities of an integration module use, kept locally per tenant.
    /// </summary>
    public sealed class SmartConnection
    {
        private Dictionary<string, ConnectionFieldValue> _values;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartConnection"/> class.
        /// </summary>
        public SmartConnection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartConnection"/> class as a deep copy with
        /// the same <see cref="Id"/>.
        /// </summary>
        /// <param name="other">The connection to copy.</param>
        public SmartConnection(SmartConnection other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));

            Id = other.Id;
            Name = other.Name;
            Description = other.Description;
            ConnectionType = other.ConnectionType;
            Module = other.Module;
            TenantId = other.TenantId;
            TenantName = other.TenantName;
            CreationTime = other.CreationTime;
            LastModifiedTime = other.LastModifiedTime;
            Values = other.Values.ToDictionary(x => x.Key, x => new ConnectionFieldValue(x.Value));
        }

        /// <summary>
        /// Gets or sets the object id given by the local database.
        /// </summary>
        public int OID { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [Index]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name, unique within a tenant.
        /// </summary>
        [Text]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        [Text]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the connection type.
        /// </summary>
        [Text]
        public string ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the name of the integration module that declares the connection type.
        /// </summary>
        [Text]
        public string Module { get; set; }

        /// <summary>
        /// Gets or sets the directory id of the tenant.
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// Gets or sets the name of the tenant.
        /// </summary>
        [Text]
        public string TenantName { get; set; }

        /// <summary>
        /// Gets or sets the time the connection was created.
        /// </summary>
        public DateTimeOffset? CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the time the connection was last modified.
        /// </summary>
        public DateTimeOffset? LastModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the field values, by field name.
        /// </summary>
        public Dictionary<string, ConnectionFieldValue> Values
        {
            get => _values ?? (_values = new Dictionary<string, ConnectionFieldValue>());
            set => _values = value;
        }

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
