using System;
using System.Collections.Generic;
using System.Linq;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// Helper methods for Smart Connection collections
    /// </summary>
    public static class SmartConnectionExtensions
    {
        /// <summary>
        /// Gets a single Smart Connection in a collection by its Id.
        /// </summary>
        /// <param name="values">Smart Connection collection to search.</param>
        /// <param name="id">The Id of the item to find.</param>
        /// <returns>The Smart Connection in the collection with the specified Id, or null if it is not found.</returns>
        public static SmartConnection FindById(this IEnumerable<SmartConnection> values, Guid id)
        {
            return values.FirstOrDefault(x => x.Id.Equals(id));
        }

        /// <summary>
        /// Checks whether a collection contains a Smart Connection with the specified Id.
        /// </summary>
        /// <param name="values">The Smart Connection collection to search.</param>
        /// <param name="id">The Id of the item to find.</param>
        /// <returns>True if an item with the specified Id is found in the collection.</returns>
        public static bool Contains(this IEnumerable<SmartConnection> values, Guid id)
        {
            return values.Any(x => x.Id.Equals(id));
        }

        /// <summary>
        /// Matches names without regard to case and returns null when none match.
        /// </summary>
        public static ConnectionType FindByName(this IEnumerable<ConnectionType> connectionTypes, string name)
        {
            return connectionTypes.FirstOrDefault(x => x.ConnectionTypeName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
