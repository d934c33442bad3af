using Evmeto.RunbookStudio.Common.Extensions;
using System;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class Limits
    {
        /// <summary>
        /// The minimum permitted expiry time for a webhook is 10 minutes from now
        /// </summary>
        public static DateTimeOffset MinWebhookExpiryTime => DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(10);

        /// <summary>
        ///  The maximum permitted expiry time for a webhook is 10 years from now, less one day (we can't get more granular)
        /// </summary>
        public static DateTimeOffset MaxWebhookExpiryTime 
        {
            // Each read uses the current clock, so read once when comparing against both the
            // minimum and the maximum.
            get
            {
                var now = DateTimeOffset.UtcNow.ToNearestMinute();
                return now.AddYears(10).AddDays(-1);
            }
        }

        /// <summary>
        ///  The minimum permitted start time for a schedule is 15 minutes from now
        /// </summary>
        public static DateTimeOffset MinScheduleStartTime
        {
            // This is five minutes later than the minimum webhook expiry.
            get => DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(15);
        }
    }
}
