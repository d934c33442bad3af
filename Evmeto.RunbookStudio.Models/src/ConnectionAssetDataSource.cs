using Evmeto.RunbookStudio.Common.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A <see cref="IDataSource"/> whose value will be a connection asset retrieved from a managed platform instance.
    /// </summary>
    public sealed class ConnectionAssetDataSource : IDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionAssetDataSource"/> class.
        /// </summary>
        /// <param name="connectionName">The name of the managed platform connection asset.</param>
        [JsonConstructor]
        public ConnectionAssetDataSource(string connectionName = null)
        {
            // A null or empty name is allowed here, unlike for certificates, and ToString shows it
            // as undefined.
            ConnectionName = connectionName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionAssetDataSource"/> class.
        /// </summary>
        /// <param name="other">An instance of <see cref="ConnectionAssetDataSource"/> to copy.</param>
        public ConnectionAssetDataSource(ConnectionAssetDataSource other)
        {
            // The null check returns its argument, so checking and reading happen in a single
            // expression.
            ConnectionName = EnsureThat.Ensure.Any.IsNotNull(other, nameof(other)).ConnectionName;
        }

        /// <summary>
        /// Gets the name of the managed platform connection asset.
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets a string identifying the type of data that this DataSource provides.
        /// </summary>
        public string TypeName => typeof(System.Collections.Hashtable).FullName;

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
            // A null or empty name falls through to the undefined label.
            if (!ConnectionName.IsNullOrEmpty())
            {
                return $"{ConnectionName} (Connection)";
            }

            return "Undefined (Connection)";
        }
    }
}
