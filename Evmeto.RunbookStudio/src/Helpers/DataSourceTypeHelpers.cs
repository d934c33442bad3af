/*
 * Translates between DataSourceType codes, data source objects and display labels.
 * CreateDataSource makes a fresh source for a code, GetTypeCode maps an instance back to a code by
 * type tests, and GetDescription gives the label for a code. A code with no case in
 * CreateDataSource produces a NullDataSource, and an instance matching none of GetTypeCode's tests
 * reports NotConfigured. Adding a source type therefore touches all three methods if it is to be
 * created, recognised and labelled.
 */
using System.Diagnostics.CodeAnalysis;

using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class DataSourceTypeHelpers
    {
        /// <summary>
        /// Builds a new source for a code; only ConstantValue receives defaultValue, and every
        /// other code ignores it.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complical switch statement, can't be avoided without significant refactoring")]
        public static IDataSource CreateDataSource(this DataSourceType dataSourceType, object defaultValue = null)
        {
            switch (dataSourceType)
            {
                case DataSourceType.ActivityOutput:
                    return new ActivityOutputDataSource();

                case DataSourceType.CertificateAsset:
                    return new CertificateAssetDataSource();

                case DataSourceType.ConnectionAsset:
                    return new ConnectionAssetDataSource();

                // defaultValue, null included, is handed straight to the constructor.
                case DataSourceType.ConstantValue:
                    return new ConstantValueDataSource(defaultValue);

                case DataSourceType.CredentialAsset:
                    return new CredentialAssetDataSource();

                // Empty-string and null constants have codes and source types of their own rather
                // than being ConstantValue with a particular value.
                case DataSourceType.EmptyStringConstantValue:
                    return new EmptyStringConstantValueDataSource();

                case DataSourceType.NullConstantValue:
                    return new NullConstantValueDataSource();

                case DataSourceType.PowerShellExpression:
                    return new PowerShellExpressionDataSource();

                case DataSourceType.RunbookParameter:
                    return new RunbookParameterDataSource();

                case DataSourceType.VariableAsset:
                    return new VariableAssetDataSource();

                case DataSourceType.RetryData:
                    return new RetryDataDataSource();

                // NotConfigured, and any value outside the listed cases such as an integer cast to
                // the enum, yields a NullDataSource.
                default:
                    return new NullDataSource();
            }
        }

        /// <summary>
        /// Recovers the code with ordered is-tests, so an instance of a subclass of a listed type
        /// reports that type's code. If one listed class derived from another, the first matching
        /// test in this order would decide the result.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complical switch statement, can't be avoided without significant refactoring")]
        public static DataSourceType GetTypeCode(this IDataSource dataSource)
        {
            if (dataSource is ActivityOutputDataSource)
            {
                return DataSourceType.ActivityOutput;
            }
            else if (dataSource is CertificateAssetDataSource)
            {
                return DataSourceType.CertificateAsset;
            }
            else if (dataSource is ConnectionAssetDataSource)
            {
                return DataSourceType.ConnectionAsset;
            }
            else if (dataSource is ConstantValueDataSource)
            {
                return DataSourceType.ConstantValue;
            }
            else if (dataSource is CredentialAssetDataSource)
            {
                return DataSourceType.CredentialAsset;
            }
            else if (dataSource is EmptyStringConstantValueDataSource)
            {
                return DataSourceType.EmptyStringConstantValue;
            }
            else if (dataSource is NullConstantValueDataSource)
            {
                return DataSourceType.NullConstantValue;
            }
            else if (dataSource is PowerShellExpressionDataSource)
            {
                return DataSourceType.PowerShellExpression;
            }
            else if (dataSource is RunbookParameterDataSource)
            {
                return DataSourceType.RunbookParameter;
            }
            else if (dataSource is VariableAssetDataSource)
            {
                return DataSourceType.VariableAsset;
            }
            else if (dataSource is RetryDataDataSource)
            {
                return DataSourceType.RetryData;
            }

            // A null argument fails every is-test and, like any unmatched instance, reports
            // NotConfigured.
            return DataSourceType.NotConfigured;
        }

        /// <summary>
        /// Maps a code to its user-facing label; the text does not always echo the member name, for
        /// example ConstantValue reads "Constant".
        /// </summary>
        public static string GetDescription(this DataSourceType value)
        {
            switch (value)
            {
                case DataSourceType.NotConfigured:
                    return "Not configured";
                case DataSourceType.ActivityOutput:
                    return "Activity output";
                case DataSourceType.CertificateAsset:
                    return "Certificate asset";
                case DataSourceType.ConnectionAsset:
                    return "Connection asset";
                case DataSourceType.ConstantValue:
                    return "Constant";
                case DataSourceType.CredentialAsset:
                    return "Credential asset";
                case DataSourceType.EmptyStringConstantValue:
                    return "Empty string";
                case DataSourceType.NullConstantValue:
                    return "Null";
                case DataSourceType.RunbookParameter:
                    // RunbookParameter is labelled as a runbook input, not a parameter.
                    return "Runbook input";
                case DataSourceType.PowerShellExpression:
                    return "PowerShell expression";
                case DataSourceType.VariableAsset:
                    return "Variable asset";
                case DataSourceType.RetryData:
                    return "Retry data";
                // Values outside the enumeration share the NotConfigured label.
                default:
                    return "Not configured";
            }
        }
    }
}
