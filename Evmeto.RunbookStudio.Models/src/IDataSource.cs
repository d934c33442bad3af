namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Where the value of a parameter, filter or condition operand comes from.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Gets the full name of the type of the value the source provides.
        /// </summary>
        string TypeName { get; }

        void Accept(IDataSourceVisitor visitor);

        T Accept<T>(IDataSourceVisitor<T> visitor);
    }
}
