/*
 * Buckets for grouping recent items by pinning or age, each value carrying a display label in its
 * Description attribute.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Helpers
{
    public enum RecentlyUsedStatus
    {
        [Description(nameof(Pinned))]
        Pinned,
        [Description(nameof(Today))]
        Today,
        [Description(nameof(Yesterday))]
        Yesterday,
        /// <summary>
        /// Labels for multi-word values are spaced literals; single-word values reuse their own
        /// name through nameof.
        /// </summary>
        [Description("This Week")]
        ThisWeek,
        [Description("Last Week")]
        LastWeek,
        [Description("This Month")]
        ThisMonth,
        [Description("Last Month")]
        LastMonth,
        [Description(nameof(Older))]
        Older,
    }
}
