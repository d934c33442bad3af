/*
 * Sorts a timestamp into one recently-used bucket by testing from the narrowest period to the
 * widest and returning the first match, so a date that is both today and this week reports Today.
 * A null date, or one older than last month, reports Older.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using System;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class RecentlyUsedStatusExtensions
    {
        public static RecentlyUsedStatus GetRecentlyUsedStatus(this DateTimeOffset? date)
        {
            if (date == null)
                return RecentlyUsedStatus.Older;

            return GetRecentlyUsedStatus(date.Value);
        }
        public static RecentlyUsedStatus GetRecentlyUsedStatus(this DateTimeOffset date)
        {        
            if (date.IsToday()) return RecentlyUsedStatus.Today;
            if (date.IsYesterday()) return RecentlyUsedStatus.Yesterday;

            if (date.IsThisWeek()) return RecentlyUsedStatus.ThisWeek;
            if (date.IsLastWeek()) return RecentlyUsedStatus.LastWeek;

            if (date.IsThisMonth()) return RecentlyUsedStatus.ThisMonth;
            if (date.IsLastMonth()) return RecentlyUsedStatus.LastMonth;

            return RecentlyUsedStatus.Older;
        }
    }
}
