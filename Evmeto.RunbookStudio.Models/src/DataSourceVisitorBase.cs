/*
 * Two visitor base classes whose Visit overloads, twelve in each, do nothing, so a subclass
 * overrides only the data-source kinds it handles. A data source's Accept calls
 * visitor.Visit(this), which picks the overload matching its own type at compile time, as
 * PowerShellExpressionDataSource does.
 */
namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Base class for visitors which accept no arguments and return no data
    /// </summary>
    public abstract class DataSourceVisitorBase : IDataSourceVisitor
    {
        /// <summary>
        /// Any kind not overridden is silently skipped.
        /// </summary>
        public virtual void Visit(ActivityOutputDataSource dataSource) { }
        public virtual void Visit(CertificateAssetDataSource dataSource) { }
        public virtual void Visit(ConnectionAssetDataSource dataSource) { }
        public virtual void Visit(ConstantValueDataSource dataSource) { }
        public virtual void Visit(CredentialAssetDataSource dataSource) { }
        public virtual void Visit(EmptyStringConstantValueDataSource dataSource) { }
        public virtual void Visit(NullConstantValueDataSource dataSource) { }
        public virtual void Visit(RunbookParameterDataSource dataSource) { }
        public virtual void Visit(PowerShellExpressionDataSource dataSource) { }
        public virtual void Visit(VariableAssetDataSource dataSource) { }
        public virtual void Visit(NullDataSource dataSource) { }
        public virtual void Visit(RetryDataDataSource dataSource) { }
    }

    /// <summary>
    /// Base class for visitors which accept no arguments and return data
    /// </summary>
    /// <typeparam name="T">Return type</typeparam>
    public abstract class DataSourceVisitorBase<T> : IDataSourceVisitor<T>
    {
        /// <summary>
        /// Any kind not overridden returns default(T): null for reference types, 0 for numbers,
        /// false for bool. For example, a DataSourceVisitorBase&lt;bool&gt; subclass that overrides
        /// only the PowerShellExpressionDataSource overload returns false for every other kind of
        /// data source.
        /// </summary>
        public virtual T Visit(ActivityOutputDataSource dataSource) { return default(T); }
        public virtual T Visit(CertificateAssetDataSource dataSource) { return default(T); }
        public virtual T Visit(ConnectionAssetDataSource dataSource) { return default(T); }
        public virtual T Visit(ConstantValueDataSource dataSource) { return default(T); }
        public virtual T Visit(CredentialAssetDataSource dataSource) { return default(T); }
        public virtual T Visit(EmptyStringConstantValueDataSource dataSource) { return default(T); }
        public virtual T Visit(NullConstantValueDataSource dataSource) { return default(T); }
        public virtual T Visit(RunbookParameterDataSource dataSource) { return default(T); }
        public virtual T Visit(PowerShellExpressionDataSource dataSource) { return default(T); }
        public virtual T Visit(VariableAssetDataSource dataSource) { return default(T); }
        public virtual T Visit(NullDataSource dataSource) { return default(T); }
        public virtual T Visit(RetryDataDataSource dataSource) { return default(T); }
    }
}
