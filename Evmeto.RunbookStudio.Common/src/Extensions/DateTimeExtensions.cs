using System;
using System.Globalization;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Rounding of dates and times, UTC display, and the "recently used" period checks.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Drops the sub-second part, keeping the kind (or the offset, for DateTimeOffset).
        /// </summary>
        public static DateTime TrimMilliseconds(this DateTime value)
        {
            return value.AddTicks(-(value.Ticks % TimeSpan.TicksPerSecond));
        }

        public static DateTimeOffset TrimMilliseconds(this DateTimeOffset value)
        {
            return value.AddTicks(-(value.Ticks % TimeSpan.TicksPerSecond));
        }

        public static TimeSpan TrimMilliseconds(this TimeSpan value)
        {
            return TimeSpan.FromTicks(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Rounds to the nearest whole minute; 30 seconds and more round up, so 10:07:40 gives
        /// 10:08:00.
        /// </summary>
        public static DateTime ToNearestMinute(this DateTime value)
        {
            return value.AddTicks(GetMinuteRounding(value.Ticks));
        }

        public static DateTimeOffset ToNearestMinute(this DateTimeOffset value)
        {
            return value.AddTicks(GetMinuteRounding(value.Ticks));
        }

        /// <summary>
        /// The start of the hour the value falls in, so 10:07:40 gives 10:00:00 the same day.
        /// </summary>
        public static DateTimeOffset TopOfTheHour(this DateTimeOffset value)
        {
            return value.AddTicks(-(value.Ticks % TimeSpan.TicksPerHour));
        }

        /// <summary>
        /// The value in UTC, written the same way whatever the user's culture, e.g.
        /// "2024-05-01 13:30:00 UTC".
        /// </summary>
        public static string ToStringUtc(this DateTime value)
        {
            return value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        }

        public static bool IsToday(this DateTimeOffset value)
        {
            return LocalDate(value) == DateTime.Today;
        }

        public static bool IsYesterday(this DateTimeOffset value)
        {
            return LocalDate(value) == DateTime.Today.AddDays(-1);
        }

        /// <summary>
        /// Weeks start on the first day of the week of the current culture.
        /// </summary>
        public static bool IsThisWeek(this DateTimeOffset value)
        {
            return StartOfWeek(LocalDate(value)) == StartOfWeek(DateTime.Today);
        }

        public static bool IsLastWeek(this DateTimeOffset value)
        {
            return StartOfWeek(LocalDate(value)) == StartOfWeek(DateTime.Today).AddDays(-7);
        }

        public static bool IsThisMonth(this DateTimeOffset value)
        {
            DateTime date = LocalDate(value);
            return date.Year == DateTime.Today.Year && date.Month == DateTime.Today.Month;
        }

        public static bool IsLastMonth(this DateTimeOffset value)
        {
            DateTime date = LocalDate(value);
            DateTime lastMonth = DateTime.Today.AddMonths(-1);
            return date.Year == lastMonth.Year && date.Month == lastMonth.Month;
        }

        private static long GetMinuteRounding(long ticks)
        {
            long remainder = ticks % TimeSpan.TicksPerMinute;
            return remainder >= TimeSpan.TicksPerMinute / 2 ? TimeSpan.TicksPerMinute - remainder : -remainder;
        }

        /// <summary>
        /// The periods are judged on the user's local calendar.
        /// </summary>
        private static DateTime LocalDate(DateTimeOffset value)
        {
            return value.ToLocalTime().Date;
        }

        private static DateTime StartOfWeek(DateTime date)
        {
            DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            int daysIntoWeek = (7 + (date.DayOfWeek - firstDay)) % 7;
            return date.AddDays(-daysIntoWeek);
        }
    }
}
