using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A connection type of an automation account: the fields its connections have.
    /// </summary>
    public sealed class ConnectionTypeAsset : CloudResource
    {
        private List<ConnectionField> _fields;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionTypeAsset"/> class.
        /// </summary>
        public ConnectionTypeAsset()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionTypeAsset"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentId">The id of the automation account.</param>
        public ConnectionTypeAsset(string name, Guid parentId) : base(name, parentId)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the type is defined by the service rather than
        /// by an imported module.
        /// </summary>
        public bool IsGlobal { get; set; }

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        public List<ConnectionField> Fields
        {
            get => _fields ?? (_fields = new List<ConnectionField>());
            set => _fields = value;
        }

        /// <inheritdoc />
        public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);
    }
}
