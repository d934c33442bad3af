/*
 * Turns each kind of data source into a fragment of PowerShell text by visiting it, and leaves the
 * form of plain constant values to subclasses. Automation assets become calls to the matching
 * Get-Automation cmdlet with a single-quoted name. Activity outputs become an
 * $ActivityOutput['name'] indexer with an optional property path after it. Runbook parameters
 * become variables. Null and retry-data sources give null instead of text.
 */
using System;
using System.Text;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services.Core
{
    public abstract class DataSourceFormatterBase : IDataSourceVisitor<string>
    {
        public abstract string Visit(ConstantValueDataSource dataSource);

        public string Visit(ActivityOutputDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            var builder = new StringBuilder("$ActivityOutput[");
            // The name is escaped and wrapped in quotes here, so O'Brien gives
            // $ActivityOutput['O''Brien'].
            var escapedName = FormatSingleQuoteString(dataSource.ActivityName);
            builder.Append(escapedName);
            builder.Append(']');

            // With a null or empty path the bare indexer is returned, with no trailing dot.
            if (dataSource.Path.IsNullOrEmpty())
            {
                return builder.ToString();
            }

            string converted = dataSource.Path.FormatPropertyPath();
            builder.Append('.');
            builder.Append(converted);

            return builder.ToString();
        }

        public string Visit(CertificateAssetDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            // The quotes are written here because EscapeSingleQuotes only doubles apostrophes. A
            // null name interpolates as empty text, which gives -Name ''.
            return $"(Get-AutomationCertificate -Name '{EscapeSingleQuotes(dataSource.CertificateName)}')";
        }

        public string Visit(ConnectionAssetDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            return $"(Get-AutomationConnection -Name '{EscapeSingleQuotes(dataSource.ConnectionName)}')";
        }

        public string Visit(CredentialAssetDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            return $"(Get-AutomationPSCredential -Name '{EscapeSingleQuotes(dataSource.CredentialName)}')";
        }

        public string Visit(EmptyStringConstantValueDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            return "''";
        }

        public string Visit(NullConstantValueDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            return "$null";
        }

        public string Visit(RunbookParameterDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            // The parameter name is joined to the $ sigil exactly as stored, with no quoting or
            // escaping.
            return '$' + dataSource.ParameterName;
        }

        public string Visit(PowerShellExpressionDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            return dataSource.Expression.FormatPowerShellExpression();
        }

        public string Visit(VariableAssetDataSource dataSource)
        {
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            return $"(Get-AutomationVariable -Name '{EscapeSingleQuotes(dataSource.VariableName)}')";
        }

        public string Visit(NullDataSource dataSource)
        {
            // Returning null tells the caller that this source produces no expression text.
            return null;
        }

        public string Visit(RetryDataDataSource dataSource)
        {
            return null;
        }

        /// <summary>
        /// Unlike EscapeSingleQuotes, this adds the surrounding quotes and calls Replace directly
        /// on the value instead of passing null through.
        /// </summary>
        private static string FormatSingleQuoteString(string value)
        {
            string escapedName = value.Replace("'", "''");
            return $"'{escapedName}'";
        }

        private static string EscapeSingleQuotes(string value)
        {
            // Only doubles apostrophes, for example a'b becomes a''b, and returns null for a null
            // value.
            return value?.Replace("'", "''");
        }
    }
}
