/*
 * Two visitor contracts over the same twelve data source kinds: one form returns nothing, and the
 * other returns a value of T.
 */
namespace Evmeto.RunbookStudio.Models
{
    public interface IDataSourceVisitor
    {
        /// <summary>
        /// Each overload takes one concrete data source type. Adding a new kind means adding an
        /// overload to both interfaces, and every class that implements them must then add it too.
        /// </summary>
        void Visit(ActivityOutputDataSource dataSource);
        void Visit(CertificateAssetDataSource dataSource);
        void Visit(ConnectionAssetDataSource dataSource);
        void Visit(ConstantValueDataSource dataSource);
        void Visit(CredentialAssetDataSource dataSource);
        void Visit(EmptyStringConstantValueDataSource dataSource);
        void Visit(NullConstantValueDataSource dataSource);
        void Visit(RunbookParameterDataSource dataSource);
        void Visit(PowerShellExpressionDataSource dataSource);
        void Visit(VariableAssetDataSource dataSource);
        void Visit(NullDataSource dataSource);
        void Visit(RetryDataDataSource dataSource);
    }

    /// <summary>
    /// The out modifier makes T covariant, so a visitor that yields a derived result type can be
    /// used where a visitor yielding its base type is expected.
    /// </summary>
    public interface IDataSourceVisitor<out T>
    {
        T Visit(ActivityOutputDataSource dataSource);
        T Visit(CertificateAssetDataSource dataSource);
        T Visit(ConnectionAssetDataSource dataSource);
        T Visit(ConstantValueDataSource dataSource);
        T Visit(CredentialAssetDataSource dataSource);
        T Visit(EmptyStringConstantValueDataSource dataSource);
        T Visit(NullConstantValueDataSource dataSource);
        T Visit(RunbookParameterDataSource dataSource);
        T Visit(PowerShellExpressionDataSource dataSource);
        T Visit(VariableAssetDataSource dataSource);
        T Visit(NullDataSource dataSource);
        T Visit(RetryDataDataSource dataSource);
    }
}
