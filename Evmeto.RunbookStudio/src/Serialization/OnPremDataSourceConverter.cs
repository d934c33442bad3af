/*
 * Turns a data source attached to a runbook parameter into the matching Azure graph runbook value
 * descriptor. Convert wraps the parameter in a visitor and lets the data source dispatch to the
 * Visit overload for its own type, so each kind of source maps to one kind of descriptor. Named
 * sources (activity output, certificate, connection, credential, variable, runbook parameter,
 * expression) yield null when their name or text is empty, so no value is assigned. Constant
 * values are coerced to the parameter's declared type, and a failure there is reported as an
 * InvalidRunbookException that names the parameter.
 */
namespace Evmeto.RunbookStudio.Serialization;

using System;
using System.Globalization;
using System.Management.Automation;
using EnsureThat;
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.IntegrationModule.Common;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Parameter = Evmeto.RunbookStudio.Models.Parameter;
using Type = System.Type;

/// <summary>
/// Converts from an OnPrem data source instance to an Azure data source instance.
/// </summary>
public sealed class OnPremDataSourceConverter
{
    public static IValueDescriptor Convert(Parameter parameter, IDataSource dataSource)
    {
        // A null data source fails here, but the parameter is not checked. It is only read later,
        // by constant conversion and the error message.
        Ensure.Any.IsNotNull(dataSource, nameof(dataSource));
        var visitor = new OnPremToAzureDataSourceVisitor(parameter);
        return dataSource.Accept(visitor);
    }

    /// <summary>
    /// <para>
    ///     This visitor visits a Evmeto.RunbookStudio.Models.IDataSource which represents 
    ///     a data source assigned to runbook parameter and creates an equivalent 
    ///     Azure.GraphRunbook.Model.Executable.IValueDescriptor object.
    /// </para>
    /// </summary>
    private class OnPremToAzureDataSourceVisitor : DataSourceVisitorBase<IValueDescriptor>
    {
        /// <summary>
        /// One converter instance is shared by all visitors, and ChangeType always passes it the
        /// invariant culture.
        /// </summary>
        private static readonly ValueConverter ValueConverter = new();
        private readonly Parameter _parameter;

        public OnPremToAzureDataSourceVisitor(Parameter parameter)
        {
            _parameter = parameter;
        }

        public override IValueDescriptor Visit(ActivityOutputDataSource dataSource)
        {
            var activityName = dataSource.ActivityName;

            if (activityName.IsNullOrEmpty())
            {
                return null;
            }

            // A missing or empty path gives the descriptor no path parts. Otherwise the path is
            // split on dots, so "Properties.Name" becomes ["Properties", "Name"].
            var pathParts = (dataSource.Path?.IsNullOrEmpty() ?? true) ? null : dataSource.Path?.Split(".".ToCharArray());
            return new ActivityOutputValueDescriptor(activityName, pathParts);
        }

        public override IValueDescriptor Visit(CertificateAssetDataSource dataSource)
        {
            var certificateName = dataSource.CertificateName;

            return !certificateName.IsNullOrEmpty() ? new AutomationCertificateValueDescriptor(certificateName) : null;
        }

        public override IValueDescriptor Visit(ConnectionAssetDataSource dataSource)
        {
            var connectionName = dataSource.ConnectionName;
            return !connectionName.IsNullOrEmpty() ? new AutomationConnectionValueDescriptor(connectionName) : null;
        }

        public override IValueDescriptor Visit(ConstantValueDataSource dataSource)
        {
            var value = dataSource.Value;

            // Nulls and values whose text is empty produce no descriptor. Explicit empty-string
            // and null constants have their own source types, handled further down.
            if (value == null || value.ToString().IsNullOrEmpty())
            {
                return null;
            }

            // Dates skip type conversion. SpecifyKind only relabels the kind as UTC without
            // shifting the clock time, so 10:00 local stays 10:00, now marked UTC.
            if (value is DateTime)
            {
                var date = (DateTime)value;
                value = DateTime.SpecifyKind(date, DateTimeKind.Utc);

                return new ConstantValueDescriptor(value);
            }

            // The target type comes from the parameter's type name, so the same constant can
            // convert differently depending on which parameter it is assigned to.
            var conversionType = TypeHelper.GetUnderlyingTypeFromName(_parameter.TypeName);

            try
            {
                return new ConstantValueDescriptor(ChangeType(value, conversionType));
            }
            catch (Exception)
            {
                // Any exception raised while converting or wrapping the value is replaced by a
                // user-facing error that names the expected type and the parameter's display name.
                throw InvalidConstantValueDataSourceException(conversionType.Name);
            }
        }

        public override IValueDescriptor Visit(CredentialAssetDataSource dataSource)
        {
            var credentialName = dataSource.CredentialName;

            return !credentialName.IsNullOrEmpty() ? new AutomationCredentialValueDescriptor(credentialName) : null;
        }

        /// <summary>
        /// Explicit empty-string and null constants map to dedicated descriptors instead of null,
        /// so they stay distinct from a source that yields nothing.
        /// </summary>
        public override IValueDescriptor Visit(EmptyStringConstantValueDataSource dataSource)
        {
            return new EmptyStringConstantValueDescriptor();
        }

        public override IValueDescriptor Visit(NullConstantValueDataSource dataSource)
        {
            return new NullConstantValueDescriptor();
        }

        public override IValueDescriptor Visit(RunbookParameterDataSource dataSource)
        {
            var parameterName = dataSource.ParameterName;

            return !parameterName.IsNullOrEmpty() ? new RunbookParameterValueDescriptor(parameterName) : null;
        }

        public override IValueDescriptor Visit(PowerShellExpressionDataSource dataSource)
        {
            var expression = dataSource.Expression;

            return !expression.IsNullOrEmpty() ? new PowerShellExpressionValueDescriptor(expression) : null;
        }

        public override IValueDescriptor Visit(VariableAssetDataSource dataSource)
        {
            var variableName = dataSource.VariableName;

            return !variableName.IsNullOrEmpty() ? new AutomationVariableValueDescriptor(variableName) : null;
        }

        /// <summary>
        /// A NullDataSource stands for no source, so nothing is produced.
        /// </summary>
        public override IValueDescriptor Visit(NullDataSource dataSource)
        {
            return null;
        }

        private Exception InvalidConstantValueDataSourceException(string typeName)
        {
            return new InvalidRunbookException($"You must provide a valid {typeName} value for the data source assigned to parameter '{_parameter.DisplayName}'.");
        }

        /// <summary>
        /// Normalizes the target type before handing off to ValueConverter. For example, int[]
        /// converts the value to int, int? converts to int, and SwitchParameter converts to bool. A
        /// null or object target returns the value unchanged.
        /// </summary>
        private static object ChangeType(object value, Type conversionType)
        {
            try
            {
                if (conversionType == null || conversionType == typeof(object))
                {
                    return value;
                }

                if (conversionType.IsArray)
                {
                    conversionType = conversionType.GetElementType() ?? typeof(object);
                }

                if (conversionType.IsNullable())
                {
                    conversionType = Nullable.GetUnderlyingType(conversionType) ?? typeof(object);
                }

                if (conversionType == typeof(SwitchParameter))
                {
                    conversionType = typeof(bool);
                }

                return ValueConverter.Convert(value, conversionType, CultureInfo.InvariantCulture);
            }
#pragma warning disable CA1031 // CA1031: Do not catch general exception types. We need to handle all possible errors and return the original value
            catch
#pragma warning restore CA1031
            {
                // On any conversion failure the value falls back to its text form, so a constant
                // that cannot become the target type is kept as a string instead of throwing.
                return value?.ToString();
            }
        }
    }
}
