/*
 * Produces the text value for a named parameter from a data source. Parameters are indexed by Id
 * when the formatter is built. Format finds the parameter and hands a nested visitor to the data
 * source's Accept, which calls back the matching Visit overload. The constant-value overload maps
 * an option display name to its underlying value. It then lets an ICustomFormatter from the format
 * provider render the value, keyed by the parameter Id, and uses ToString when no formatter result
 * is available.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EnsureThat;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services.Core
{
    internal sealed class SmartParameterFormatter
    {
        private readonly IDictionary<string, Parameter> _parameters;
        private readonly IFormatProvider _formatProvider;

        public SmartParameterFormatter(IEnumerable<Parameter> parameters, IFormatProvider formatProvider)
        {
            // Duplicate parameter ids make ToDictionary throw, so the constructor fails rather
            // than keeping one.
            _parameters = Ensure.Any.IsNotNull(parameters).ToDictionary(x => x.Id, x => x);
            _formatProvider = Ensure.Any.IsNotNull(formatProvider);
        }

        public string Format(string parameterId, IDataSource dataSource)
        {
            Ensure.String.IsNotNullOrEmpty(parameterId, nameof(parameterId));
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            // A missing id is reported by throwing DiscoveryException, never by returning null.
            if (!TryGetParameter(parameterId, out var smartParameter))
            {
                throw ParameterNotFoundException(parameterId);
            }

            var formatter = new DataSourceFormatter(smartParameter, _formatProvider);
            return dataSource.Accept(formatter);
        }

        private static System.Exception ParameterNotFoundException(string id)
        {
            return new DiscoveryException($"Unable to format value for smart filter with id '{id}'.");
        }

        private bool TryGetParameter(string id, out Parameter result)
        {
            return _parameters.TryGetValue(id, out result);
        }

        private class DataSourceFormatter : DataSourceFormatterBase
        {
            private readonly IFormatProvider _formatProvider;
            private readonly Parameter _parameter;

            public DataSourceFormatter(Parameter parameter, IFormatProvider formatProvider)
            {
                _parameter = Ensure.Any.IsNotNull(parameter);
                _formatProvider = Ensure.Any.IsNotNull(formatProvider);
            }

            public override string Visit(ConstantValueDataSource dataSource)
            {
                Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

                var value = dataSource.Value;

                // Only string values are tried as display names. With an option whose display name
                // is "Yes" and value true, the constant "Yes" becomes true before formatting,
                // while "yes" doesn't match because the comparison is ordinal.
                if (value is string valueAsString && TryGetOptionByDisplayName(valueAsString, out var option))
                {
                    value = option.Value;
                }

                // The as-cast gives null when the provider returns nothing usable. The
                // null-conditional call then leaves result null, which sends control to the
                // ToString fallback.
                var formatter = _formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;
                var result = formatter?.Format(_parameter.Id, value, CultureInfo.InvariantCulture);

                if (result != null) return result;

                // A null value comes back as null rather than an empty string.
                return value?.ToString();
            }

            private bool TryGetOptionByDisplayName(string value, out SmartOption result)
            {
                // If several options share a display name, the first in Values is used.
                result = _parameter.Values.FirstOrDefault(x => x.DisplayName.Equals(value, System.StringComparison.Ordinal));

                return result != null;
            }
        }
    }
}
