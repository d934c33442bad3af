using Evmeto.RunbookStudio.Common.Extensions;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A <see cref="IDataSource"/> whose value will be a certificate retrieved from a managed platform instance.
    /// </summary>
    public sealed class CertificateAssetDataSource : IDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateAssetDataSource"/> class.
        /// </summary>
        /// <param name="certificateName">The name of the managed platform certificate asset.</param>
        [JsonConstructor]
        public CertificateAssetDataSource(string certificateName)
        {
            // This constructor is also the deserialization entry, so JSON with a missing or empty
            // certificate name fails to load.
            CertificateName = EnsureThat.Ensure.String.IsNotNullOrEmpty(certificateName, nameof(certificateName));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateAssetDataSource"/> class.
        /// </summary>
        /// <param name="other">An instance of <see cref="CertificateAssetDataSource"/> to copy.</param>
        public CertificateAssetDataSource(CertificateAssetDataSource other)
        {
            // The argument is checked before it is read, so a null source fails as an argument
            // error and not as a null dereference.
            EnsureThat.EnsureArg.IsNotNull(other, nameof(other));

            // Only the name is copied; TypeName is fixed by the class and needs no copy.
            CertificateName = other.CertificateName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateAssetDataSource"/> class.
        /// </summary>
        /// <remarks>Use for deserialization only.</remarks>
        public CertificateAssetDataSource()
        {
            // Bypasses the non-empty rule, so an instance built this way has an empty name until
            // it is set.
            CertificateName = string.Empty;
        }

        /// <summary>
        /// Gets the name of the managed platform certificate asset.
        /// </summary>
        public string CertificateName { get; set; }

        /// <summary>
        /// Gets a string identifying the type of data that this DataSource provides.
        /// </summary>
        public string TypeName => typeof(X509Certificate).FullName;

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
            // An empty or null name yields the undefined label rather than " (Certificate)".
            if (!string.IsNullOrEmpty(CertificateName))
            {
                return $"{CertificateName} (Certificate)";
            }

            return "Undefined (Certificate)";
        }
    }
}
