using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// An occurrence of a week day in a month, such as the second Monday.
    /// </summary>
    public sealed class MonthlyOccurrence
    {
        /// <summary>
        /// Gets or sets the week day.
        /// </summary>
        public DayOfWeek Day { get; set; }

        /// <summary>
        /// Gets or sets which occurrence of the day: 1 to 4 counts from the start of the month, -1
        /// is the last one.
        /// </summary>
        public int? Occurrence { get; set; }
    }
}
