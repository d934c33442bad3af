/*
 * Marks a parameter whose data source has not been configured. It has an empty TypeName and
 * displays as "Not configured". A shared Instance is provided, and both Accept methods check the
 * visitor for null before dispatching.
 */
using EnsureThat;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Specifies that no data source has been configured for the parameter
    /// </summary>
    public sealed class NullDataSource : IDataSource
    {
        /// <summary>
        /// The implicit public constructor still allows other instances, and Equals is not
        /// overridden here. A reference comparison with Instance therefore matches only this shared
        /// object, while a type check such as "is NullDataSource" matches any instance.
        /// </summary>
        public static readonly NullDataSource Instance = new NullDataSource();

        public string TypeName => string.Empty;

        public void Accept(IDataSourceVisitor visitor)
        {
            Ensure.Any.IsNotNull(visitor);
            visitor.Visit(this);
        }

        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            Ensure.Any.IsNotNull(visitor);
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            return "Not configured";
        }
    }
}
