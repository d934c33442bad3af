/*
 * Turns a data source into the text value for a named smart filter. The constructor indexes the
 * filters by Id. Format looks one filter up, wraps it in a nested visitor and lets the data source
 * dispatch to that visitor through Accept. For constant values the visitor replaces a matching
 * option display name with the option's value. It then asks the format provider's ICustomFormatter
 * to render the value, passing the filter Id as the format string, and falls back to ToString.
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
    internal sealed class SmartFilterFormatter
    {
        private readonly IDictionary<string, SmartFilter> _filters;
        private readonly IFormatProvider _formatProvider;

        public SmartFilterFormatter(IEnumerable<SmartFilter> filters, IFormatProvider formatProvider)
        {
            // ToDictionary throws if two filters share an Id, so filter ids must be unique.
            _filters = Ensure.Any.IsNotNull(filters).ToDictionary(x => x.Id, x => x);
            _formatProvider = Ensure.Any.IsNotNull(formatProvider);
        }

        public string Format(string filterId, IDataSource dataSource)
        {
            Ensure.String.IsNotNullOrEmpty(filterId, nameof(filterId));
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            // An unknown filter id throws DiscoveryException instead of returning null.
            if (!TryGetSmartFilter(filterId, out var smartFilter))
            {
                throw FilterNotFoundException(filterId);
            }

            var formatter = new DataSourceFormatter(smartFilter, _formatProvider);
            return dataSource.Accept(formatter);
        }

        private static System.Exception FilterNotFoundException(string id)
        {
            return new DiscoveryException($"Unable to format value for smart filter with id '{id}'.");
        }

        private bool TryGetSmartFilter(string id, out SmartFilter result)
        {
            return _filters.TryGetValue(id, out result);
        }

        private class DataSourceFormatter : DataSourceFormatterBase
        {
            private readonly IFormatProvider _formatProvider;
            private readonly SmartFilter _smartFilter;

            public DataSourceFormatter(SmartFilter smartFilter, IFormatProvider formatProvider)
            {
                _smartFilter = Ensure.Any.IsNotNull(smartFilter);
                _formatProvider = Ensure.Any.IsNotNull(formatProvider);
            }

            public override string Visit(ConstantValueDataSource dataSource)
            {
                Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

                var value = dataSource.Value;

                // For example, if an option has display name "High" and value 3, the constant
                // "High" is formatted as 3. The match is ordinal, so it is case-sensitive.
                if (value is string valueAsString && TryGetOptionByDisplayName(valueAsString, out var option))
                {
                    value = option.Value;
                }

                // If the provider gives no ICustomFormatter, or the formatter returns null, the
                // value's own ToString is used, and a null value yields null.
                var formatter = _formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;
                var result = formatter?.Format(_smartFilter.Id, value, CultureInfo.InvariantCulture);

                if (result != null) return result;

                return value != null ? value.ToString() : null;
            }

            private bool TryGetOptionByDisplayName(string value, out SmartOption result)
            {
                // When display names repeat, the first matching option in Values wins.
                result = _smartFilter.Values.FirstOrDefault(x => x.DisplayName.Equals(value, System.StringComparison.Ordinal));

                return result != null;
            }
        }
    }
}
