/*
 * Lazily yields connection fields, leaving out any whose name equals "LicenseKey" by
 * case-sensitive ordinal comparison.
 */
using System.Collections.Generic;
using System.Linq;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class ConnectionFieldExtensions
    {
        public static IEnumerable<ConnectionField> ExcludeLicenseKey(this IEnumerable<ConnectionField> items)
        {
            return EnsureThat.Ensure.Any.IsNotNull(items, nameof(items)).Where(connectionField => !connectionField.Name.Equals("LicenseKey"));
        }
    }
}
