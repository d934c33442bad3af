using System;
using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A variable of an automation account.
    /// </summary>
    public sealed class VariableAsset : CloudResource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariableAsset"/> class.
        /// </summary>
        public VariableAsset()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableAsset"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentId">The id of the automation account.</param>
        public VariableAsset(string name, Guid parentId) : base(name, parentId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableAsset"/> class as a copy that syncs
        /// as a new resource.
        /// </summary>
        /// <param name="other">The variable to copy.</param>
        public VariableAsset(VariableAsset other) : base(other)
        {
            IsEncrypted = other.IsEncrypted;
            Value = other.Value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value is encrypted; the cloud never returns an
        /// encrypted value.
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// Gets or sets the value as JSON.
        /// </summary>
        [Text]
        public string Value { get; set; }

        /// <inheritdoc />
        public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);
    }
}
