using Evmeto.RunbookStudio.Common.Extensions;
using Newtonsoft.Json;
using System.Management.Automation;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A <see cref="IDataSource"/> whose value will be a credential retrieved from a managed platform instance.
    /// </summary>
    public sealed class CredentialAssetDataSource : IDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialAssetDataSource"/> class.
        /// </summary>
        /// <param name="credentialName">The name of the managed platform credential asset.</param>
        [JsonConstructor]
        public CredentialAssetDataSource(string credentialName)
        {
            // Unlike the certificate source, the name is not validated; null or empty is shown as
            // undefined.
            CredentialName = credentialName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialAssetDataSource"/> class.
        /// </summary>
        /// <param name="other">An instance of <see cref="CredentialAssetDataSource"/> to copy.</param>
        public CredentialAssetDataSource(CredentialAssetDataSource other)
        {
            EnsureThat.EnsureArg.IsNotNull(other, nameof(other));

            CredentialName = other.CredentialName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialAssetDataSource"/> class.
        /// </summary>
        /// <remarks>Use for deserialization only.</remarks>
        public CredentialAssetDataSource()
        {
        }

        /// <summary>
        /// Gets the name of the managed platform credential asset.
        /// </summary>
        public string CredentialName { get; set; }

        /// <summary>
        /// Gets a string identifying the type of data that this DataSource provides.
        /// </summary>
        public string TypeName => typeof(PSCredential).FullName;

        /// <summary>
        /// Accepts an <see cref="IDataSourceVisitor"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        public void Accept(IDataSourceVisitor visitor)
        {
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            visitor.Visit(this);
        }

        /// <summary>
        /// Accepts an <see cref="IDataSource{T}"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        /// <returns>The result of visiting this <see cref="IDataSource{T}"/> instance.</returns>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // A null or empty name gives the undefined label.
            if (!CredentialName.IsNullOrEmpty())
            {
                return $"{CredentialName} (Credential)";
            }

            return "Undefined (Credential)";
        }
    }
}
