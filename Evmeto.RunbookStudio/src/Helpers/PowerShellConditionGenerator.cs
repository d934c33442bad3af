/*
 * Generate starts a ConditionVisitor at the root condition. A comparison renders each operand
 * through a DataSourceVisitor, and a group renders its children with the same ConditionVisitor, so
 * nested groups yield nested parentheses. Activity outputs index $ActivityOutput, assets become
 * Get-Automation calls in parentheses, and constants go through PowerShellFormatProvider.
 */
using System;
using System.Globalization;
using System.Linq;
using EnsureThat;
using Evmeto.IntegrationModule.Common;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Writes a graphical condition as a PowerShell expression: a comparison becomes
    /// "left -op right", and a group joins its conditions with -and or -or inside parentheses.
    /// </summary>
    public static class PowerShellConditionGenerator
    {
        /// <summary>
        /// One provider instance is shared by every constant that is formatted.
        /// </summary>
        private static readonly PowerShellFormatProvider FormatProvider = new PowerShellFormatProvider();

        public static string Generate(IGraphicalCondition condition)
        {
            Ensure.Any.IsNotNull(condition, nameof(condition));
            return condition.Accept(new ConditionVisitor());
        }

        private static string GetOperator(ConditionOperator conditionOperator)
        {
            switch (conditionOperator)
            {
                case ConditionOperator.EqualTo: return "-eq";
                case ConditionOperator.NotEqualTo: return "-ne";
                case ConditionOperator.GreaterThan: return "-gt";
                case ConditionOperator.GreaterThanOrEqual: return "-ge";
                case ConditionOperator.LessThan: return "-lt";
                case ConditionOperator.LessThanOrEqual: return "-le";
                case ConditionOperator.Like: return "-like";
                case ConditionOperator.NotLike: return "-notlike";
                case ConditionOperator.Match: return "-match";
                case ConditionOperator.NotMatch: return "-notmatch";
                // An operator without a case yields null, which the comparison visitor treats as a
                // comparison without an operator.
                default: return null;
            }
        }

        private sealed class ConditionVisitor : IGraphicalConditionVisitor<string>
        {
            /// <summary>
            /// Without an operator only the left operand is tested, for its truth value.
            /// </summary>
            public string Visit(GraphicalComparisonCondition condition)
            {
                // One data source visitor renders both operands of this comparison.
                var dataSources = new DataSourceVisitor();
                var left = condition.LeftOperand.Accept(dataSources);
                var op = GetOperator(condition.Operator);
                // The right operand is only rendered when there is an operator. For example,
                // parameters Count and Max with GreaterThan give "$Count -gt $Max".
                return op is null ? left : left + " " + op + " " + condition.RightOperand.Accept(dataSources);
            }

            public string Visit(GraphicalConditionGroup condition)
            {
                // Every operator other than Or joins with -and. For example, Or over "$A" and "$B
                // -eq $C" gives "($A -or $B -eq $C)", and a group without conditions gives "()".
                var separator = condition.LogicalOperator == LogicalOperator.Or ? " -or " : " -and ";
                return "(" + string.Join(separator, condition.Conditions.Select(x => x.Accept(this))) + ")";
            }
        }

        private sealed class DataSourceVisitor : DataSourceVisitorBase<string>
        {
            public override string Visit(ActivityOutputDataSource dataSource)
            {
                var output = "$ActivityOutput[" + dataSource.ActivityName.ToSingleQuoteString() + "]";
                // A non-empty path follows a dot, as FormatPropertyPath writes it; otherwise the
                // whole output object is used.
                return dataSource.Path.IsNullOrEmpty() ? output : output + "." + dataSource.Path.FormatPropertyPath();
            }

            /// <summary>
            /// Asset names are inserted between single quotes as they stand.
            /// </summary>
            public override string Visit(CertificateAssetDataSource dataSource) => "(Get-AutomationCertificate -Name '" + dataSource.CertificateName + "')";

            public override string Visit(ConnectionAssetDataSource dataSource) => "(Get-AutomationConnection -Name '" + dataSource.ConnectionName + "')";

            public override string Visit(ConstantValueDataSource dataSource)
            {
                var formatter = (ICustomFormatter)FormatProvider.GetFormat(typeof(ICustomFormatter));
                // The custom formatter gets an empty format string and the invariant culture, so
                // the text does not depend on the user's locale.
                return formatter.Format(string.Empty, dataSource.Value, CultureInfo.InvariantCulture);
            }

            public override string Visit(CredentialAssetDataSource dataSource) => "(Get-AutomationPSCredential -Name '" + dataSource.CredentialName + "')";

            public override string Visit(EmptyStringConstantValueDataSource dataSource) => "''";

            /// <summary>
            /// A null constant and a NullDataSource both render as $null.
            /// </summary>
            public override string Visit(NullConstantValueDataSource dataSource) => "$null";

            public override string Visit(RunbookParameterDataSource dataSource) => "$" + dataSource.ParameterName;

            /// <summary>
            /// Parentheses make the expression evaluate as one operand before the comparison
            /// operator applies.
            /// </summary>
            public override string Visit(PowerShellExpressionDataSource dataSource) => "(" + dataSource.Expression + ")";

            public override string Visit(VariableAssetDataSource dataSource) => "(Get-AutomationVariable -Name '" + dataSource.VariableName + "')";

            public override string Visit(NullDataSource dataSource) => "$null";

            public override string Visit(RetryDataDataSource dataSource)
            {
                // OutputCount needs the nested ".Output.Count"; every other retry data type uses
                // its enum member name as the property after $RetryData.
                return dataSource.RetryDataType == RetryDataType.OutputCount
                    ? "$RetryData.Output.Count"
                    : "$RetryData." + dataSource.RetryDataType;
            }
        }
    }
}
