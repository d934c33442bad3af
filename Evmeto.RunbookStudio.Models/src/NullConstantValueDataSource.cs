/*
 * Defines a data source that stands for a constant null value, shown as "(Null)" with an empty
 * TypeName. Each Accept checks the visitor for null and then dispatches to its Visit overload for
 * this type.
 */
using EnsureThat;

namespace Evmeto.RunbookStudio.Models
{
    public class NullConstantValueDataSource : IDataSource
    {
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

        public string TypeName => string.Empty;

        public override string ToString()
        {
            return "(Null)";
        }
    }
}
