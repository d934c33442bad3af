using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services.Extensions
{
    /// <summary>
    /// Orders cloud resources the way the services present them.
    /// </summary>
    public static class CloudResourceExtensions
    {
        /// <summary>
        /// Orders resources by name, with the default string comparer; the sorting is deferred.
        /// </summary>
        public static IEnumerable<T> OrderByName<T>(this IEnumerable<T> source)
            where T : CloudResource
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            return source.OrderBy(x => x.Name);
        }
    }
}
