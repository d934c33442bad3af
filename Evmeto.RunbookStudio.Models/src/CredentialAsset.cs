using System;
using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A credential of an automation account.
    /// </summary>
    public sealed class CredentialAsset : CloudResource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialAsset"/> class.
        /// </summary>
        public CredentialAsset()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialAsset"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentId">The id of the automation account.</param>
        public CredentialAsset(string name, Guid parentId) : base(name, parentId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialAsset"/> class as a copy that syncs
        /// as a new resource.
        /// </summary>
        /// <param name="other">The credential to copy.</param>
        public CredentialAsset(CredentialAsset other) : base(other)
        {
            UserName = other.UserName;
            Password = other.Password;
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        [Text]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password; the cloud never returns it, so it is set only before an upload.
        /// </summary>
        public string Password { get; set; }

        /// <inheritdoc />
        public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);
    }
}
