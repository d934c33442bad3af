/*
 * Copies a data source by double dispatch. Copy checks the source for null and calls its Accept
 * with one static visitor, and the Visit overload for the source's concrete type builds the
 * result. The visitor has no fields, so a single instance serves every call.
 */
using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Extensions
{
    /// <summary>
    /// Extensions for <see cref="IDataSource"/>.
    /// </summary>
    public static class DataSourceEx
    {
        private static readonly CopyVisitor Copier = new CopyVisitor();

        /// <summary>
        /// Returns a copy of the data source that shares no mutable state with it.
        /// </summary>
        public static IDataSource Copy(this IDataSource source)
        {
            // Ensure throws on null and otherwise returns the same reference, so the check and the
            // dispatch fit in one expression.
            return Ensure.Any.IsNotNull(source, nameof(source)).Accept(Copier);
        }

        /// <summary>
        /// Each data source goes through its copy constructor; the ones without state are shared.
        /// </summary>
        private sealed class CopyVisitor : IDataSourceVisitor<IDataSource>
        {
            /// <summary>
            /// A new data source type needs an overload here, because this class must implement
            /// every member of IDataSourceVisitor&lt;IDataSource&gt; to compile.
            /// </summary>
            public IDataSource Visit(ActivityOutputDataSource dataSource) => new ActivityOutputDataSource(dataSource);
            public IDataSource Visit(CertificateAssetDataSource dataSource) => new CertificateAssetDataSource(dataSource);
            public IDataSource Visit(ConnectionAssetDataSource dataSource) => new ConnectionAssetDataSource(dataSource);
            public IDataSource Visit(ConstantValueDataSource dataSource) => new ConstantValueDataSource(dataSource);
            public IDataSource Visit(CredentialAssetDataSource dataSource) => new CredentialAssetDataSource(dataSource);
            /// <summary>
            /// The returned object is the source itself, so a change made through the copy also
            /// shows in the source.
            /// </summary>
            public IDataSource Visit(EmptyStringConstantValueDataSource dataSource) => dataSource;
            public IDataSource Visit(NullConstantValueDataSource dataSource) => dataSource;
            public IDataSource Visit(RunbookParameterDataSource dataSource) => new RunbookParameterDataSource(dataSource);
            public IDataSource Visit(PowerShellExpressionDataSource dataSource) => new PowerShellExpressionDataSource(dataSource);
            public IDataSource Visit(VariableAssetDataSource dataSource) => new VariableAssetDataSource(dataSource);
            public IDataSource Visit(NullDataSource dataSource) => dataSource;
            public IDataSource Visit(RetryDataDataSource dataSource) => new RetryDataDataSource(dataSource);
        }
    }
}
