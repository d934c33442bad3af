using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Comparer used to compare activities based on their id.
    /// </summary>
    public sealed class ActivitySameId : EqualityComparer<Activity>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type T to compare.</param>
        /// <param name="y">The second object of type T to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public override bool Equals(Activity x, Activity y)
        {
            // Two nulls count as equal, which keeps this consistent with GetHashCode returning 0
            // for null.
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }

            // Ordinal comparison makes ids that differ only in case count as different activities.
            return x.Id.Equals(y.Id, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="activity">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The type of <paramref name="activity"/> is a reference type and <paramref name="activity"/> is null.</exception>
        public override int GetHashCode(Activity activity)
        {
            // Null maps to 0 instead of throwing, so null entries can sit in hashed collections
            // that use this comparer.
            return activity?.Id.GetHashCode() ?? 0;
        }
    }
}
